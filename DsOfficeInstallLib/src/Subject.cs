/*
 * One subject's install, query and synchronize jobs. The structure json is fetched from the url
 * that JsonUrlConfig builds into the temp folder and parsed into StructureInfos. Install then
 * fetches each structure's image (STRUCTURE_ID_CHAR.png under the PngUrlConfig folder) into the
 * PathConfig folder and notifies the observers. Synchronize writes the structures to the local
 * file that CreateXmlConfig names, and QueryLocalInfo reads this SchemeId's structures back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using AnyToXml;
using AnyToXml.Behaviors;
using AnyToXml.Utils;
using DsOfficeInstallLib.Config;
using DsOfficeInstallLib.Entities;
using DsOfficeInstallLib.FileDownload;
using DsOfficeInstallLib.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DsOfficeInstallLib
{
    public class Subject : BaseSubject
    {
        /// <summary>
        /// Every url and path below is built by this factory from the InstallConfig handed to each
        /// call.
        /// </summary>
        private readonly ConfigFactory _configFactory = new ConfigFactory();

        public Subject()
        {
            observers = new ArrayList();
        }

        public override bool Install(InstallConfig config)
        {
            // Reset first so an earlier call's outcome never carries into this one; if the
            // structure json fails, _InstallSucceded stays false and _ErrMsg keeps DownloadInfos'
            // reason.
            _InstallSucceded = false;
            _ErrMsg = string.Empty;
            var infos = DownloadInfos(config, ref _ErrMsg);
            if (infos != null)
            {
                var pngUrl = _configFactory.CreatePngConfig(config).Make();
                // Both Make results are joined straight to the file name below, so each must end
                // in a separator: for StructureIdChar A01 the image is fetched from pngUrl +
                // A01.png and written to path + A01.png.
                var path = _configFactory.CreatePathConfig(config).Make();
                var fileDownload = CreateDownload();
                // If the folder cannot be made, the loop's first pass fails at once and the
                // message names that structure's image; with no structures the result is just this
                // folder check.
                _InstallSucceded = FileHelper.CreateDirPath(path);
                foreach (StructureInfo info in infos.Structures)
                {
                    var fileName = info.StructureIdChar + ".png";
                    // PerformDownload returns 0 on success; the loop stops at the first failure,
                    // and images already fetched stay on disk.
                    if (!_InstallSucceded || fileDownload.PerformDownload(pngUrl + fileName, path + fileName, "", config.ExtraCookieInfos) != 0)
                    {
                        _InstallSucceded = false;
                        _ErrMsg = "下载图片失败: " + pngUrl + fileName;
                        break;
                    }
                }
            }
            // Runs on success and failure alike, once the outcome fields are final.
            NotifyObserver();
            return _InstallSucceded;
        }

        public StructureInfos QueryInfo(InstallConfig config)
        {
            var errMsg = string.Empty;
            return DownloadInfos(config, ref errMsg);
        }

        public StructureInfos QueryLocalInfo(InstallConfig config)
        {
            var localPath = _configFactory.CreateXmlConfig(config).Make();
            // A missing local file gives null, the same as a read failure, not an empty list.
            if (!File.Exists(localPath))
                return null;
            try
            {
                var infos = new StructureInfos { Success = true, Structures = new List<StructureInfo>() };
                if (config.SyncConfig.SynchronizeType == EnumSynchronizeType.SynchronizeTypeJson)
                {
                    // The json file is read whole and then narrowed to this SchemeId's structures.
                    infos = JsonConvert.DeserializeObject<StructureInfos>(File.ReadAllText(localPath));
                    infos.Structures.RemoveAll(s => s.SchemeIdChar != SchemeId);
                    return infos;
                }
                var doc = new XmlDocument();
                doc.Load(localPath);
                foreach (XmlNode node in doc.SelectNodes(string.Format("/StructData/root[@SCHEME_ID_CHAR='{0}']", SchemeId)))
                {
                    var item = new JObject();
                    // Each attribute becomes a json property of the same name, so attribute names
                    // must match StructureInfo's json names for ToObject to fill its fields; no
                    // matching node gives Success true and an empty list.
                    foreach (XmlAttribute attr in node.Attributes)
                        item[attr.Name] = attr.Value;
                    infos.Structures.Add(item.ToObject<StructureInfo>());
                }
                return infos;
            }
            catch (Exception)
            {
                // Any read or parse error ends here as null, including a json file that
                // deserializes to null.
                return null;
            }
        }

        public bool Synchronize(InstallConfig config)
        {
            var infos = QueryInfo(config);
            var localPath = _configFactory.CreateXmlConfig(config).Make();
            // Nothing is written when the server query fails, or when a local file exists and
            // OverWrite is off.
            if (infos == null || (File.Exists(localPath) && !config.SyncConfig.OverWrite))
                return false;
            try
            {
                FileHelper.CreateFilePath(localPath);
                // The backup is taken before any write and replaces an older .bak.
                if (config.SyncConfig.UseBackup && File.Exists(localPath))
                    File.Copy(localPath, localPath + ".bak", true);
                if (config.SyncConfig.SynchronizeType == EnumSynchronizeType.SynchronizeTypeJson)
                {
                    File.WriteAllText(localPath, infos.ToString());
                    return true;
                }
                // The Guid gives each call its own .json and .xml temp names.
                var tempPath = _configFactory.CreateTempConfig(config).Make() + Guid.NewGuid();
                var errMsg = string.Empty;
                File.WriteAllText(tempPath + ".json", JsonConvert.SerializeObject(infos.Structures,
                    new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
                var ret = new DsAnyToXml(new DsJsonToXmlBehavior()).FileToXmlFile(tempPath + ".json", tempPath + ".xml", ref errMsg);
                // With a local file, only root elements whose SCHEME_ID_CHAR equals SchemeId are
                // replaced and other subjects' roots are kept; without one, the converted file
                // becomes the local file. A nonzero code from either step is the result.
                if (ret == 0 && File.Exists(localPath))
                    ret = new XmlUtil().CombineXml(localPath, tempPath + ".xml", ref errMsg, true,
                        string.Format("/StructData/root[@SCHEME_ID_CHAR='{0}']", SchemeId));
                else if (ret == 0)
                    File.Copy(tempPath + ".xml", localPath, true);
                File.Delete(tempPath + ".json");
                File.Delete(tempPath + ".xml");
                return ret == 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private FileDownload.FileDownload CreateDownload()
        {
            var fileDownload = new FileDownload.FileDownload();
            fileDownload.SetDownloadBehavior(new HttpDownload());
            return fileDownload;
        }

        /// <summary>
        /// Downloads and parses the structure json; a failed download or a bad json gives null
        /// with the reason in errMsg.
        /// </summary>
        private StructureInfos DownloadInfos(InstallConfig config, ref string errMsg)
        {
            var url = _configFactory.CreateJsonConfig(config).Make();
            // The Guid keeps each call's download apart; this Make must also end in a separator.
            var jsonPath = _configFactory.CreateTempConfig(config).Make() + Guid.NewGuid() + ".txt";
            if (CreateDownload().PerformDownload(url, jsonPath, "", config.ExtraCookieInfos) != 0)
            {
                // A failed download returns before the try, so the finally below does not run for
                // it.
                errMsg = "下载结构文件失败: " + url;
                return null;
            }
            try
            {
                var infos = JsonConvert.DeserializeObject<StructureInfos>(File.ReadAllText(jsonPath));
                // A null result or a missing Structures list is thrown so it gets the catch's
                // message.
                if (infos == null || infos.Structures == null)
                    throw new InvalidDataException("structure_info");
                return infos;
            }
            catch (Exception e)
            {
                errMsg = "解析结构文件失败: " + e.Message;
                return null;
            }
            finally
            {
                File.Delete(jsonPath);
            }
        }
    }
}
