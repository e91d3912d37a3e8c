/*
 * Data-contract record for one node of a subject's course structure. It is serialized through its
 * private upper-case fields, while callers use the matching properties. ToString emits a json
 * object with lower-case keys followed by a comma, so StructureInfos can join items. Equality and
 * ordering both look only at SORT_ID.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace DsOfficeInstallLib.Entities
{
    [DataContract]
    public class StructureInfo : IEquatable<StructureInfo>, IComparable<StructureInfo>
    {
        /// <summary>
        /// A DataMember without a Name uses the field name, so the serialized keys are the
        /// upper-case names such as LEVEL, not the property names.
        /// </summary>
        [DataMember]
        private int LEVEL;
        [DataMember]
        private int SCHEME_ID_INT;
        [DataMember]
        private string CREATE_TIME;
        [DataMember]
        private string STRUCTURE_ID_CHAR;
        [DataMember]
        private int STRUCTURE_ID;
        [DataMember]
        private int IS_ROOT;
        [DataMember]
        private int TYPE_ID;
        [DataMember]
        private int SORT_ID;
        [DataMember]
        private int PARENT_ID;
        [DataMember]
        private int B_USE;
        [DataMember]
        private string SCHEME_ID_CHAR;
        [DataMember]
        private string STRUCTURE_NAME;
        [DataMember]
        private string STRUCTURE_CODE;
        [DataMember]
        private int SHOW_TYPE;
        /// <summary>
        /// TS is the only public data member and has no wrapping property.
        /// </summary>
        [DataMember]
        public string TS;

        /// <summary>
        /// The properties are plain pass-throughs to the serialized fields. IsRoot and BUse are
        /// ints, not bools, so callers compare them against numbers.
        /// </summary>
        public int Level
        {
            set { LEVEL = value; }
            get { return LEVEL; }
        }

        public int SchemeIdInt
        {
            set { SCHEME_ID_INT = value; }
            get { return SCHEME_ID_INT; }
        }

        public string CreateTime
        {
            set { CREATE_TIME = value; }
            get { return CREATE_TIME; }
        }

        public string StructureIdChar
        {
            set { STRUCTURE_ID_CHAR = value; }
            get { return STRUCTURE_ID_CHAR; }
        }

        public int StructureId
        {
            set { STRUCTURE_ID = value; }
            get { return STRUCTURE_ID; }
        }

        public int IsRoot
        {
            set { IS_ROOT = value; }
            get { return IS_ROOT; }
        }

        public int TypeId
        {
            set { TYPE_ID = value; }
            get { return TYPE_ID; }
        }

        public int SortId
        {
            set { SORT_ID = value; }
            get { return SORT_ID; }
        }

        public int ParentId
        {
            set { PARENT_ID = value; }
            get { return PARENT_ID; }
        }

        public int BUse
        {
            set { B_USE = value; }
            get { return B_USE; }
        }

        public string SchemeIdChar
        {
            set { SCHEME_ID_CHAR = value; }
            get { return SCHEME_ID_CHAR; }
        }

        public string StructureName
        {
            set { STRUCTURE_NAME = value; }
            get { return STRUCTURE_NAME; }
        }

        public string StructureCode
        {
            set { STRUCTURE_CODE = value; }
            get { return STRUCTURE_CODE; }
        }

        public int ShowType
        {
            set { SHOW_TYPE = value; }
            get { return SHOW_TYPE; }
        }


        /// <summary>
        /// String fields are written as escaped json strings and numbers as they are. A null string
        /// formats as empty quotes. The trailing comma lets
        /// StructureInfos.ToString concatenate items and trim only the last one.
        /// </summary>
        public override string ToString()
        {
            string ret = string.Empty;
            ret += "{";
            ret += string.Format(
                "\"level\":{0},\"scheme_id_int\":{1},\"create_time\":{2},\"structure_id_char\":{3},\"structure_id\":{4},\"is_root\":{5},\"type_id\":{6},\"sort_id\":{7},\"parent_id\":{8},\"b_use\":{9},\"scheme_id_char\":{10},\"structure_name\":{11},\"structure_code\":{12},\"show_type\":{13},\"ts\":{14}",
                Level, SchemeIdInt, JsonConvert.ToString(CreateTime), JsonConvert.ToString(StructureIdChar), StructureId, IsRoot, TypeId, SortId, ParentId, BUse,
                JsonConvert.ToString(SchemeIdChar), JsonConvert.ToString(StructureName), JsonConvert.ToString(StructureCode), ShowType, JsonConvert.ToString(TS));
            ret += "},";
            return ret;
        }

        /// <summary>
        /// Delegates to the typed Equals for StructureInfo arguments. Any two records with the same
        /// SortId are therefore equal, even when every other field differs.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            StructureInfo structureInfoObj = obj as StructureInfo;

            if (structureInfoObj == null)
                return false;
            else
                return Equals(structureInfoObj);
        }

        /// <summary>
        /// Orders by SortId, so List.Sort arranges structures by it. A null argument returns 1,
        /// which sorts null first. Example: SortId 3 against 5 gives -1.
        /// </summary>
        public int CompareTo(StructureInfo compareStructureInfo)
        {
            if (compareStructureInfo == null)
                return 1;

            else
                return this.SORT_ID.CompareTo(compareStructureInfo.SORT_ID);
        }

        /// <summary>
        /// Agrees with CompareTo returning 0, so List.Contains or Remove on structures match by
        /// SortId alone.
        /// </summary>
        public bool Equals(StructureInfo other)
        {
            if (other == null) return false;
            return (this.SORT_ID.Equals(other.SORT_ID));
        }
    }
}
