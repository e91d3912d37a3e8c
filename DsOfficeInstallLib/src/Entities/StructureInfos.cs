/*
 * Data-contract wrapper for a success flag and the structure list. Its ToString rebuilds the json
 * envelope from each item's own ToString.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DsOfficeInstallLib.Entities
{
    [DataContract]
    public class StructureInfos
    {
        [DataMember]
        private bool success;
        [DataMember]
        private List<StructureInfo> structure_info;

        public bool Success
        {
            set { success = value; }
            get { return success; }
        }
        public List<StructureInfo> Structures
        {
            set { structure_info = value; }
            get { return structure_info; }
        }

        /// <summary>
        /// Returns an empty string when Structures is null. Each item ends with a comma, so the
        /// final one is trimmed, and an empty list gives an empty array. The success key is written
        /// as the literal true; the Success field is not read here.
        /// </summary>
        public override string ToString()
        {
            string ret = string.Empty;

            if (Structures != null)
            {
                ret += "{\"structure_info\": [";
                foreach (StructureInfo info in Structures)
                {
                    ret += info.ToString();
                }

                if (ret.EndsWith(","))
                {
                    ret = ret.Substring(0, ret.Length - 1);
                }
                ret += "],\"success\": true}";
            }
            return ret;
        }
    }
}
