/*
 * Runs a one-shot updater for an Office add-in and its subject modules. On load, the form reads
 * its settings from EduConfigs, gathers local Office information through EduOfficeInfo and starts
 * a timer. The form is borderless, has a zero client size and is hidden from the taskbar. When the
 * timer fires, Elapsed downloads a line-based version file and compares each line with the local
 * add-in and product versions. Newer packages are downloaded, unpacked and installed, after the
 * user is asked to close Word and PowerPoint. Temporary files are removed in a finally block, and
 * the application is then closed through the ProcClose delegate, so each run checks once and
 * exits.
 */
#region

using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using AnyToXml;
using AnyToXml.Behaviors;
using AnyToXml.Utils;
using EduOfficeUpdateTool.Entitys;
using DsOfficeInstallLib.FileDownload;
using FileDownload = DsOfficeInstallLib.FileDownload;
using EduOfficeUpdateTool.Utils;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using Timer = System.Timers.Timer;
using System.ComponentModel;
using System.Drawing;

#endregion



namespace EduOfficeUpdateTool
{
    /// <summary>
    /// office更新工具界面类
    /// </summary>
    public class EduOfficeUpdateToolForm : Form
    {
        #region 属性字段

        /// <summary>
        /// 版本文件相对路径
        /// </summary>
        public string VersionTxt;

        /// <summary>
        /// oss云路径
        /// </summary>
        public string OssPath;

        /// <summary>
        /// 学校的ID
        /// </summary>
        public string Id;

        /// <summary>
        /// 学校的授权版本ID
        /// </summary>
        public string VersionId;

        /// <summary>
        /// 学校版本码
        /// </summary>
        public string VersionCode;

        /// <summary>
        /// 云路径
        /// </summary>
        public string CloudPath;

        /// <summary>
        /// 版本配置文件的名字
        /// </summary>
        public string VersionConfigName;

        /// <summary>
        /// 版本文件版本分隔符
        /// </summary>
        public string VersionSplitMark;

        /// <summary>
        /// 更新间隔
        /// </summary>
        public int UpdateInterval;

        /// <summary>
        /// word的进程名
        /// </summary>
        public string WordExeName;

        /// <summary>
        /// ppt的进程名
        /// </summary>
        public string PptExeName;

        /// <summary>
        /// Office的产品结构文件
        /// </summary>
        public string DsProduct_Office;

        /// <summary>
        /// Office的数据结构文件
        /// </summary>
        public string DsStructureForOffice;

        /// <summary>
        /// 版本号名称
        /// </summary>
        public string VersionCodeName;

        /// <summary>
        /// office版本名称
        /// </summary>
        public string OfficeVersionName;

        /// <summary>
        /// Offic2007的插件名称
        /// </summary>
        public string Office07Name;

        /// <summary>
        /// Offic2010的插件名称
        /// </summary>
        public string Office10Name;

        #endregion

        #region 无用的构造

        /// <summary>
        /// 界面构造方法
        /// </summary>
        public EduOfficeUpdateToolForm()
        {
            this.InitializeComponent();

            // Starting every identifier at empty rather than null lets the string checks in
            // Elapsed run without a null test.
            this.VersionTxt = string.Empty;
            this.OssPath = string.Empty;
            this.Id = string.Empty;
            this.VersionId = string.Empty;
            this.VersionCode = string.Empty;
        }

        /// <summary>
        /// 界面构造方法
        /// </summary>
        public EduOfficeUpdateToolForm(string versionTxt, string ossPath, string id, string versionId,
            string versionCode)
        {
            this.InitializeComponent();

            // This overload sets neither CloudPath nor any settings; the settings are filled in by
            // the Load handler before the timer starts.
            this.VersionTxt = versionTxt;
            this.OssPath = ossPath;
            this.Id = id;
            this.VersionId = versionId;
            this.VersionCode = versionCode;
        }

        #endregion

        #region 构造

        /// <summary>
        /// 界面构造方法
        /// </summary>
        /// <param name="args">
        /// args[0]:Oss根目录(注意以/结尾)
        /// args[1]:学校ID(类似3481)
        /// args[2]:授权版本ID(类似215)
        /// args[3]:上传文件的父路径(类似This.PathWebUpdateServer)</param>
        public EduOfficeUpdateToolForm(string[] args)
        {
            // The designer setup runs first, so the Load handler is wired even if the argument
            // parsing below fails.
            this.InitializeComponent();

            try
            {
                // An array with fewer than four entries throws here, and any fields already
                // assigned keep their values; the exception is logged and an application exit is
                // requested.
                this.OssPath = args[0];
                this.Id = args[1];
                this.VersionId = args[2];
                this.CloudPath = args[3];
            }
            catch (Exception)
            {
                InfoLog.Write("构造方法调用了错误的参数!", false);
                Application.Exit();
            }
        }

        #endregion

        /// <summary>
        /// 关闭窗体
        /// </summary>
        private void CloseWindow()
        {
            // Application.Exit is reached through the ProcClose delegate, which Elapsed calls with
            // Invoke so that the exit happens on the UI thread rather than the timer's pool
            // thread.
            Application.Exit();
        }

        #region 窗体加载事件

        /// <summary>
        /// 加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EduOfficeUpdateToolFormLoad(object sender, EventArgs e)
        {
            // ProcClose must be set before the timer starts, because Elapsed ends by invoking it.
            this.ProcClose = CloseWindow;

            // The downloader is created before the timer starts, so it exists when Elapsed first
            // fires. Its HTTP behaviour is what PerformDownload later uses.
            _fileDownload = new FileDownload.FileDownload();
            _fileDownload.SetDownloadBehavior(new HttpDownload());

            #region  读取配置中获取更新的频率

            //获取更新频率
            try
            {
                // Convert.ToInt16 throws on non-numeric or out-of-range text, and the catch then
                // falls back to 5; a configured "5" gives 5 directly.
                this.UpdateInterval = Convert.ToInt16(EduConfigs.UpdateInterval);
            }
            catch (Exception ex)
            {
                InfoLog.Write("读取配置项<UpdateInterval>出错,将采用默认值<5>,出错信息: " + ex.Message, false);
                this.UpdateInterval = 5;
            }

            try
            {
                // Every setting below follows the same pattern: a failure while reading is logged
                // and a fixed default is used instead, so later code always has a value for each
                // field.
                this.VersionConfigName = EduConfigs.VersionConfigName;
            }
            catch (Exception ex)
            {
                InfoLog.Write("读取配置项<VersionConfigName>出错,将采用默认值<index.txt>,出错信息: " + ex.Message, false);
                this.VersionConfigName = "index.txt";
            }

            try
            {
                // Elapsed passes this string to Convert.ToChar, so it must be exactly one
                // character long; ":" splits a version line into its six fields.
                this.VersionSplitMark = EduConfigs.VersionSplitMark;
            }
            catch (Exception ex)
            {
                InfoLog.Write("读取配置项<UpdateInterval>出错,将采用默认值<:>,出错信息: " + ex.Message, false);
                this.VersionSplitMark = ":";
            }

            try
            {
                // Both process names may be given with or without ".exe"; Elapsed appends or
                // strips the suffix as each call requires.
                this.WordExeName = EduConfigs.WordExeName;
            }
            catch (Exception ex)
            {
                InfoLog.Write("读取配置项<WordExeName>出错,将采用默认值<WinWord.exe>,出错信息: " + ex.Message, false);
                this.WordExeName = "WinWord.exe";
            }

            try
            {
                this.PptExeName = EduConfigs.PptExeName;
            }
            catch (Exception ex)
            {
                InfoLog.Write("读取配置项<PptExeName>出错,将采用默认值<PowerPnt.exe>,出错信息: " + ex.Message, false);
                this.PptExeName = "PowerPnt.exe";
            }

            try
            {
                this.DsProduct_Office = EduConfigs.DsProduct_Office;
            }
            catch (Exception ex)
            {
                InfoLog.Write("读取配置项<DsProduct_Office>出错,将采用默认值<DsProduct_Office.xml>,出错信息: " + ex.Message, false);
                this.DsProduct_Office = "DsProduct_Office.xml";
            }

            try
            {
                this.DsStructureForOffice = EduConfigs.DsStructureForOffice;
            }
            catch (Exception ex)
            {
                InfoLog.Write("读取配置项<DsStructureForOffice>出错,将采用默认值<DsStructureForOffice.xml>,出错信息: " + ex.Message, false);
                this.DsStructureForOffice = "DsStructureForOffice.xml";
            }

            try
            {
                this.VersionCodeName = EduConfigs.VersionCodeName;
            }
            catch (Exception ex)
            {
                InfoLog.Write("读取配置项<VersionCodeName>出错,将采用默认值<VersionCode>,出错信息: " + ex.Message, false);
                this.VersionCodeName = "VersionCode";
            }

            try
            {
                this.OfficeVersionName = EduConfigs.OfficeVersionName;
            }
            catch (Exception ex)
            {
                InfoLog.Write("读取配置项<OfficeVersionName>出错,将采用默认值<OfficeVersion>,出错信息: " + ex.Message, false);
                this.OfficeVersionName = "OfficeVersion";
            }

            try
            {
                this.Office10Name = EduConfigs.Office10Name;
            }
            catch (Exception ex)
            {
                InfoLog.Write("读取配置项<Office10Name>出错,将采用默认值<DSCloudVersionOFFICEAddin2010V1>,出错信息: " + ex.Message, false);
                this.Office10Name = "DSCloudVersionOFFICEAddin2010V1";
            }

            try
            {
                this.Office07Name = EduConfigs.Office07Name;
            }
            catch (Exception ex)
            {
                InfoLog.Write("读取配置项<Office07Name>出错,将采用默认值<DSCloudVersionOFFICEAddin2007V1>,出错信息: " + ex.Message, false);
                this.Office07Name = "DSCloudVersionOFFICEAddin2007V1";
            }

            #endregion

            #region 获取本地Office信息

            //获取本地Office信息模块
            _eduOfficeInfo = new EduOfficeInfo();

            // GetInfo and SetInfo return 0 on success. Any other result clears SuccGetInfo, which
            // makes Elapsed try GetInfo again before it gives up.
            string error = string.Empty;
            //获取本机基本信息
            if (_eduOfficeInfo.GetInfo(ref error) != 0)
            {
                _eduOfficeInfo.SuccGetInfo = false;
            }
            //设置本机基本信息
            if (_eduOfficeInfo.SetInfo(this.Id, this.VersionId, "a", ref error) != 0)
            {
                // SetInfo receives the school ID and licence version ID from the command line,
                // which are later compared with lines of the version file.
                _eduOfficeInfo.SuccGetInfo = false;
            }

            //获取本机学科版本信息
            _eduOfficeInfo.GetProductInfo(this.DsProduct_Office, ref error);
            #endregion

            // The interval is UpdateInterval × 100 milliseconds, so the default of 5 gives 500 ms
            // before the single update check runs.
            var timer = new Timer { Interval = this.UpdateInterval * 100 };
            timer.Elapsed += Elapsed;
            timer.Start();
        }//endfunction Form_Load

        /// <summary>
        /// 获取版本信息并执行下载功能
        /// </summary>
        private void Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Disabling the timer at once keeps it from raising Elapsed again on another pool
            // thread while this long download-and-install work is still running.
            var timer = (Timer)sender;
            timer.Enabled = false;

            string error = string.Empty;
            FileStream fs = null;
            StreamReader sr = null;

            // These locals are declared outside the try block so that the post-processing step and
            // the finally block can see the last version line read and the temporary paths.
            string[] arrStr = null;

            string urlVersion = string.Empty;
            string pathVersion = string.Empty;

            string tempPath = string.Empty;
            string urlZip = string.Empty;
            string pathZip = string.Empty;

            string urlVersionFileName = string.Empty;
            string content = string.Empty;

            string productSubject = string.Empty;
            string productVersionId = string.Empty;
            bool validForDownload = false;

            string showElement = string.Empty;
            string ds_product_reference = string.Empty;
            //try finally内的语句用于保证Finally能保证释放所有对象
            try
            {
                // The do/while(false) block lets a break skip straight to the post-processing
                // step. A break inside the line loop below only leaves that loop, with the same
                // result.
                do
                {
                    //在以前获取本机信息失败的情况下,再次尝试获取本机信息
                    if (!this._eduOfficeInfo.SuccGetInfo)
                    {
                        // This retries only the read of local information. SetInfo is not called
                        // again here.
                        if (this._eduOfficeInfo.GetInfo(ref error) == 0)
                        {
                            this._eduOfficeInfo.SuccGetInfo = true;
                        }
                    }

                    //本机信息获取失败,直接终止下载程序执行
                    if (!this._eduOfficeInfo.SuccGetInfo)
                    {
                        InfoLog.Write("获取基本信息出错!", false);
                        break;
                    }

                    // The Word version string is read once and used later to choose the add-in
                    // folder; it is empty when the registry lookup fails.
                    String projectVersion = this.GetOfficeVersion();

                    //获取version文件路径
                    urlVersion = this.OssPath + (this.OssPath.EndsWith("/") ? "" : "/");
                    // A leading slash on CloudPath is dropped and a trailing one is added. For
                    // example, OssPath "a", CloudPath "/b", Id 3481 and VersionId 215 give
                    // "a/b/3481/215/index.txt?super=1".
                    urlVersion += this.CloudPath.StartsWith("/") ? this.CloudPath.Substring(1) : this.CloudPath;
                    urlVersion += this.CloudPath.EndsWith("/") ? "" : "/";
                    urlVersion += this.Id + "/";
                    urlVersion += this.VersionId + "/";
                    urlVersion += this.VersionConfigName + "?super=1";

                    // A new GUID folder under the user's temp directory is used for each run,
                    // giving for example "%TEMP%\<guid>\index.txt", so downloads from separate
                    // runs never clash.
                    pathVersion = Path.GetTempPath();
                    pathVersion += pathVersion.EndsWith("\\") ? "" : "\\";
                    pathVersion += Guid.NewGuid().ToString() + (this.VersionConfigName.StartsWith("\\") ? this.VersionConfigName : "\\" + this.VersionConfigName);

                    //存在性测试/清除善后的依据
                    FileHelper.CreateFilePath(pathVersion);

                    //下载版本文件
                    if (this._fileDownload.PerformDownload(urlVersion, pathVersion, "") != 0)
                    {
                        InfoLog.Write("下载版本信息文件出错: " + urlVersion + "_保存到: " + pathVersion, false);
                        break;
                    }

                    // The stream and reader are kept in outer variables so that the finally block
                    // closes them however the block is left.
                    fs = new FileStream(pathVersion, FileMode.Open, FileAccess.Read);
                    sr = new StreamReader(fs, Encoding.UTF8);

                    //处理版本信息文件
                    while (!string.IsNullOrEmpty(content = sr.ReadLine()))
                    {
                        // A well-formed line such as "s:v:c:f.zip:m:u" splits into six fields; a
                        // field containing the separator would change the count.
                        arrStr = content.Split(Convert.ToChar(this.VersionSplitMark));

                        //0:科目ID
                        //1:版本ID
                        //2:版本号
                        //3:文件名
                        //4:文件MD5
                        //5:url短连接码
                        if (arrStr.Length != 6)
                        {
                            // A malformed line stops the reading of all later lines, not just this
                            // one.
                            InfoLog.Write("本行版本信息出错, " + content, false);
                            break;
                        }

                        // The flag is reset for each line, so after the loop it reflects only the
                        // last line handled, which the post-processing step relies on.
                        validForDownload = false;

                        //比较机器是否有Office组件主体需更新
                        if (CompareUtil.CompareVersion(content, this._eduOfficeInfo.Id, this._eduOfficeInfo.VersionId, this._eduOfficeInfo.OfficeVersionCode, this.VersionSplitMark, ref error) == 1)
                        {
                            // An add-in update clears the subject fields. Later zip handling uses
                            // those empty fields to take the add-in branch instead of the subject
                            // branch.
                            productSubject = string.Empty;
                            productVersionId = string.Empty;
                            validForDownload = true;
                            InfoLog.Write("Office插件有更新!", false);
                        }
                        else//再比较机器是否有Office下学科模块需更新
                        {
                            // The products are checked in list order. The first result of 1 marks
                            // the subject for update, and a result of 2 ends the search without
                            // one.
                            int result = 0;
                            foreach (EduOfficeProductInfo efpi in this._eduOfficeInfo.ProductInfos)
                            {
                                result = CompareUtil.CompareVersion(content, efpi.ID, efpi.VersionId, efpi.VersionCode,
                                    this.VersionSplitMark, ref error);
                                if (result == 1)
                                {
                                    // The subject ID and version ID are taken from fields 0 and 1
                                    // of the version line, not from the local product entry.
                                    productSubject = arrStr[0];
                                    productVersionId = arrStr[1];
                                    validForDownload = true;
                                    //需要更新
                                    InfoLog.Write("学科有更新,学科ID: <" + productSubject + ">,版本ID: <" + productVersionId + ">", false);
                                    break;
                                }
                                if (result == 2)
                                {
                                    //不用更新
                                    break;
                                }
                            }
                        }

                        //按照版本文件中的信息下载版本包
                        if (validForDownload)
                        {

                            // The package URL uses the same base as the version file, with the
                            // file name from field 3, for example "a/b/3481/215/pkg.zip?super=1".
                            urlZip = this.OssPath + (this.OssPath.EndsWith("/") ? "" : "/");
                            urlZip += this.CloudPath.StartsWith("/") ? this.CloudPath.Substring(1) : this.CloudPath;
                            urlZip += this.CloudPath.EndsWith("/") ? "" : "/";
                            urlZip += this.Id + "/";
                            urlZip += this.VersionId + "/";
                            urlZip += arrStr[3] + "?super=1";

                            // Each package gets its own new GUID path under temp, which is also
                            // used as the unpack folder for zip packages.
                            tempPath = Path.GetTempPath();
                            tempPath += tempPath.EndsWith("\\") ? "" : "\\";
                            tempPath += Guid.NewGuid().ToString();
                            // The exception goes to the outer catch, where it is logged, and all
                            // remaining lines are skipped.
                            if (arrStr[3].EndsWith("."))
                            {
                                throw new Exception("版本更新文件结尾是.");
                            }

                            // A zip is saved next to the GUID folder, for example
                            // "%TEMP%\<guid>.zip". Any other file is saved inside it, for example
                            // "%TEMP%\<guid>\setup.exe".
                            if (arrStr[3].ToLower().EndsWith(".zip"))
                            {
                                pathZip = tempPath + arrStr[3].Substring(arrStr[3].LastIndexOf("."));
                            }
                            else
                            {
                                pathZip = tempPath + "\\" + arrStr[3];
                            }

                            // The full paths are compared, so a name such as "..\x.exe" that
                            // resolves outside the GUID folder is refused with an exception before
                            // anything is downloaded.
                            if (!Path.GetFullPath(pathZip).StartsWith(Path.GetFullPath(tempPath), StringComparison.OrdinalIgnoreCase))
                            {
                                throw new Exception("版本更新文件路径不在临时目录内: " + arrStr[3]);
                            }

                            //存在性测试/清除善后的依据
                            FileHelper.CreateFilePath(pathZip);
                            // Field 4 is passed as the expected MD5. A non-zero result is treated
                            // as failure and ends the line loop.
                            if (this._fileDownload.PerformDownload(urlZip, pathZip, arrStr[4]) != 0)
                            {
                                InfoLog.Write("下载版本zip文件失败, " + urlZip + "_本地路径: " + pathZip + "_md5: " + arrStr[4], false);
                                break;
                            }
                            if (arrStr[3].ToLower().EndsWith(".zip"))
                            {
                                // After the trailing backslash is added, tempPath is the unpack
                                // folder, and the paths built below are simply appended to it.
                                tempPath += "\\";

                                //存在性测试/清除善后的依据
                                FileHelper.CreateDirPath(tempPath);

                                // UnZipFile returns 0 on success. On failure, nothing has been
                                // installed yet and the loop ends.
                                if (ZipUtils.UnZipFile(pathZip, tempPath, ref error) != 0)
                                {
                                    InfoLog.Write("解压文件失败, " + pathZip + "_zippath: " + tempPath, false);
                                    break;
                                }
                            }

                            //如果有宿主程序在运行,提示关闭后继续升级
                            bool msgFlag = true;
                            // This loop repeats until neither Word nor PowerPoint is running, or
                            // until both have been closed. Pressing Cancel just shows the prompt
                            // again while either one still runs.
                            while (msgFlag)
                            {
                                // IsProcessRun is given the name with ".exe", while DsKillProcess
                                // below is given it without. For example, "WinWord.exe" is checked
                                // as "WinWord.exe" and closed as "WinWord".
                                if (DsProcess.IsProcessRun(this.WordExeName + (this.WordExeName.IndexOf(".exe") != -1 ? "" : ".exe")) ||
                                    DsProcess.IsProcessRun(this.PptExeName + (this.PptExeName.IndexOf(".exe") != -1 ? "" : ".exe")))
                                {
                                    InfoLog.Write("有Office软件在运行", false);
                                    DialogResult dr =
                                        MessageBox.Show("检测到OFFICE云平台工具新版本,请保存并关闭Office、点击\"确定\"更新！", "信息提示",
                                            MessageBoxButtons.OKCancel);
                                    if (DialogResult.OK != dr)
                                    {
                                        continue;
                                    }
                                    // DsKillProcess returns 0 on success. If closing Word fails,
                                    // loopFlag is cleared and the outer loop prompts again.
                                    var loopFlag = true;
                                    while (loopFlag)
                                    {
                                        if (DsProcess.IsProcessRun(this.WordExeName + (this.WordExeName.IndexOf(".exe") != -1 ? "" : ".exe")))
                                        {
                                            if (
                                                DsProcess.DsKillProcess(this.WordExeName.IndexOf(".exe") != -1
                                                        ? this.WordExeName.Substring(0, this.WordExeName.IndexOf(".exe"))
                                                        : this.WordExeName) != 0)
                                            {
                                                loopFlag = false;
                                                continue;
                                            }
                                        }
                                        // If PowerPoint is not running, or closing it succeeds,
                                        // the loop breaks with loopFlag still true, which lets the
                                        // update go ahead. A failed close clears the flag and
                                        // leads to another prompt.
                                        if (DsProcess.IsProcessRun(this.PptExeName + (this.PptExeName.IndexOf(".exe") != -1 ? "" : ".exe")) == false)
                                        {
                                            break;
                                        }
                                        if (
                                            DsProcess.DsKillProcess(this.PptExeName.IndexOf(".exe") != -1
                                                    ? this.PptExeName.Substring(0, this.PptExeName.IndexOf(".exe"))
                                                    : this.PptExeName) == 0)
                                        {
                                            break;
                                        }
                                        loopFlag = false;
                                    }

                                    if (loopFlag == false)
                                    {
                                        continue;
                                    }
                                    msgFlag = false;
                                    continue;
                                }

                                msgFlag = false;
                            }

                            // This helper process is closed before files are replaced; the result
                            // of the close is not checked.
                            if (DsProcess.IsProcessRun("ForOfficeDoc.exe"))
                            {
                                DsProcess.DsKillProcess("ForOfficeDoc");
                            }

                            if (arrStr[3].ToLower().EndsWith(".zip"))
                            {
                                XmlDocument document = new XmlDocument();

                                // The product XML is copied to a .bak file, which is the copy that
                                // gets loaded and edited. The original is overwritten only after
                                // all edits succeed, so a break in between leaves it untouched.
                                File.Copy((this._eduOfficeInfo.AppDataPath + (this._eduOfficeInfo.AppDataPath.EndsWith("\\") ? "" : "\\") + this.DsProduct_Office), (this._eduOfficeInfo.AppDataPath + (this._eduOfficeInfo.AppDataPath.EndsWith("\\") ? "" : "\\") + this.DsProduct_Office + ".bak"), true);
                                StreamReader xmltr = new StreamReader((this._eduOfficeInfo.AppDataPath + (this._eduOfficeInfo.AppDataPath.EndsWith("\\") ? "" : "\\") + this.DsProduct_Office + ".bak"));
                                document.Load(xmltr);
                                xmltr.Close();

                                // The subject fields are set only when a product entry reported an
                                // update, so this branch installs subject data and the other
                                // branch installs the add-in.
                                if (!string.IsNullOrEmpty(productSubject) && !string.IsNullOrEmpty(productVersionId))
                                {
                                    //学科完整数据
                                    String tempDataFolder = tempPath + "Office" + "\\";
                                    // tempPath already ends with a backslash, so these paths sit
                                    // directly inside the unpack folder, for example
                                    // "<unpack>\Office\" and "<unpack>\DsStructureForOffice.xml".
                                    String dataStructurePath = tempPath + this.DsStructureForOffice;
                                    String jsonDataStructurePath = tempPath +"DsStructureForOffice.json";
                                    DsAnyToXml ds = new DsAnyToXml(new DsJsonToXmlBehavior());
                                    string error2 = String.Empty;
                                    // The structure data is merged only if the package contains
                                    // the JSON file. It is first converted into XML at
                                    // dataStructurePath by DsAnyToXml.
                                    if (File.Exists(jsonDataStructurePath))
                                    {
                                        if (ds.FileToXmlFile(jsonDataStructurePath, dataStructurePath, ref error2) != 0)
                                        {
                                            InfoLog.Write("json转xml出错！", false);
                                            break;
                                        }
                                        XmlUtil xml = new XmlUtil();
                                        String xmlPath = this._eduOfficeInfo.AppDataPath + (this._eduOfficeInfo.AppDataPath.EndsWith("\\") ? "" : "\\") + this.DsStructureForOffice;

                                        // The XPath picks the local root element whose
                                        // SCHEME_ID_CHAR equals the subject's version ID; for
                                        // version ID 215 this is
                                        // "/StructData/root[@SCHEME_ID_CHAR='215']".
                                        String xPath = String.Format("/StructData/root[@SCHEME_ID_CHAR='{0}']", productVersionId);
                                        if (xml.CombineXml(xmlPath, dataStructurePath, ref error, true, xPath) != 0)
                                        {
                                            InfoLog.Write("整合xml出错！", false);
                                            break;
                                        }
                                        // Every product element with the matching scheme_id gets
                                        // its version attribute set to field 2, so the next
                                        // comparison sees the new version. The attribute must
                                        // exist, or an exception ends the run.
                                        XmlNodeList productList = document.SelectNodes("/DsProduct/product[@scheme_id='" + productVersionId + "']");
                                        foreach (XmlNode productNode in productList)
                                        {
                                            productNode.Attributes[VersionCodeName].Value = arrStr[2];
                                        }            
                                    } 
                                    //学科素材
                                    if (Directory.Exists(tempDataFolder))
                                    {
                                        // The package's Office folder is copied into the local
                                        // resource path. This happens even when no JSON structure
                                        // file was present.
                                        if (!FileHelper.CopyDir(tempDataFolder, this._eduOfficeInfo.ResourcePath))
                                        {
                                            InfoLog.Write("拷贝目录出错：" + tempDataFolder + "_" + this._eduOfficeInfo.ResourcePath, false);
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // The unpack folder is the starting point for the add-in
                                    // source folder chosen below.
                                    urlVersionFileName = tempPath;

                                    // Only a package whose version field equals this exact string
                                    // rewrites the ShowElement attribute in DsProductReference.xml
                                    // before the add-in is copied.
                                    if (arrStr[2] == "4.15101001")
                                    {
                                        ds_product_reference = this._eduOfficeInfo.AppDataPath + (this._eduOfficeInfo.AppDataPath.EndsWith("\\") ? "" : "\\") + "DsProductReference.xml";
                                        try
                                        {
                                            var doc_reference = new XmlDocument();
                                            doc_reference.Load(ds_product_reference);
                                            // An absolute path to the document element matches at
                                            // most that one root node.
                                            XmlNodeList ds_product_reference_nodeList = doc_reference.SelectNodes("/DsProduct");
                                            if (ds_product_reference_nodeList.Count > 0)
                                            {
                                                String thVersion = string.Empty;
                                                String showElementRest = string.Empty;
                                                foreach (XmlNode node_reference in ds_product_reference_nodeList)
                                                {
                                                    showElement = node_reference.Attributes["ShowElement"].Value;
                                                    int index_1 = StringUtils.GetCharLength(showElement, '1', ref showElementRest);
                                                    int index_0 = StringUtils.GetCharLength(showElement, '0', ref showElementRest);
                                                    // The code treats a negative count as zero. If the
                                                    // string holds only '0' and '1', the two counts add
                                                    // up to its length; for example, "101" gives 2 + 1 =
                                                    // 3.
                                                    int index = (index_1 > -1 ? index_1 : 0) + (index_0 > -1 ? index_0 : 0);
                                                    if (index == showElement.Length)
                                                    {
                                                        thVersion = showElement;
                                                        // The string is padded with '1' up to nine
                                                        // characters ("101" becomes "101111111") and then
                                                        // encoded. A string of nine or more characters is
                                                        // not padded, and any other string is written back
                                                        // unchanged.
                                                        for (int i = 0; i < 9 - index; i++)
                                                        {
                                                            thVersion = thVersion + "1";
                                                        }
                                                        thVersion = DesUtils.DESEnCode(thVersion, "CHANGEME");
                                                    }
                                                    else
                                                    {
                                                        thVersion = showElement;
                                                    }
                                                    node_reference.Attributes["ShowElement"].Value = thVersion;
                                                }
                                            }
                                            doc_reference.Save(ds_product_reference);

                                        }
                                        catch (Exception ex)
                                        {
                                            InfoLog.Write(ex.Message, false);
                                            break;
                                        }
                                    }
                                    // GetOfficeVersion returns "12", "14" or "15" for the Word
                                    // versions handled here. Any other value, including an empty
                                    // one, falls through to the 32-bit 2010 add-in folder.
                                    if (String.Compare(projectVersion, "12") == 0)
                                    {
                                        // For version "12" the folder is the 2007 add-in name plus
                                        // a backslash, for example
                                        // "<unpack>DSCloudVersionOFFICEAddin2007V1\".
                                        urlVersionFileName = urlVersionFileName
                                            + (this.Office07Name.EndsWith("\\") ? this.Office07Name : this.Office07Name + "\\");
                                    }
                                    else if (String.Compare(projectVersion, "14") == 0 || String.Compare(projectVersion, "15") == 0)
                                    {
                                        if (IsOffice64())
                                        {
                                            // A trailing backslash on the name is removed before
                                            // the bitness suffix is added, so both "…2010V1" and
                                            // "…2010V1\" become "…2010V1X64\".
                                            urlVersionFileName = urlVersionFileName
                                                + (this.Office10Name.EndsWith("\\") ?
                                                this.Office10Name.Substring(0, this.Office10Name.LastIndexOf("\\")) :
                                                this.Office10Name) + "X64\\";
                                        }
                                        else
                                        {
                                            urlVersionFileName = urlVersionFileName
                                                + (this.Office10Name.EndsWith("\\") ?
                                                this.Office10Name.Substring(0, this.Office10Name.LastIndexOf("\\")) :
                                                this.Office10Name) + "X86\\";
                                        }
                                    }
                                    else
                                    {
                                        urlVersionFileName = urlVersionFileName
                                            + (this.Office10Name.EndsWith("\\") ?
                                            this.Office10Name.Substring(0, this.Office10Name.LastIndexOf("\\")) :
                                            this.Office10Name) + "X86\\";
                                    }
                                    //存在性判断!
                                    if (Directory.Exists(urlVersionFileName))
                                    {
                                        // Only if the chosen folder exists in the package is it
                                        // copied into the add-in path. The version attribute on
                                        // the document's first child node is then set to field 2.
                                        if (!FileHelper.CopyDir(urlVersionFileName, this._eduOfficeInfo.AddInPath))
                                        {
                                            InfoLog.Write("拷贝目录出错：" + urlVersionFileName + "_" + this._eduOfficeInfo.AddInPath, false);
                                            break;
                                        }
                                        XmlNode node = document.FirstChild;
                                        node.Attributes[OfficeVersionName].Value = arrStr[2];
                                    }
                                }
                                //处理本地ds_prodct_office.xml文件，达到安装/更新word插件的目的
                                document.Save((this._eduOfficeInfo.AppDataPath + (this._eduOfficeInfo.AppDataPath.EndsWith("\\") ? "" : "\\") + this.DsProduct_Office + ".bak"));
                                // The edited XML is saved to the .bak file first and then copied
                                // over the original.
                                File.Copy((this._eduOfficeInfo.AppDataPath + (this._eduOfficeInfo.AppDataPath.EndsWith("\\") ? "" : "\\") + this.DsProduct_Office + ".bak"), (this._eduOfficeInfo.AppDataPath + (this._eduOfficeInfo.AppDataPath.EndsWith("\\") ? "" : "\\") + this.DsProduct_Office), true);
                            }
                            else if (File.Exists(pathZip) && pathZip.ToLower().IndexOf((EduConfigs.UpdatePackageGuid + ".exe").ToLower()) != -1)
                            {
                                // A package that is not a zip is started only if its path contains
                                // the configured package GUID followed by ".exe". The process is
                                // started without waiting for it to finish.
                                var p = new Process { StartInfo = { FileName = pathZip, WorkingDirectory = tempPath } };
                                Process.Start(p.StartInfo);
                            }
                        }
                    }
                    //至此,全部下载完成
                } while (false);

                //此处用于执行全部更新完成后的操作
                if ((!(validForDownload)) && arrStr != null && arrStr.Length > 2 && (arrStr[2] == "4.15101001") && (string.IsNullOrEmpty(productSubject))
                     && (string.IsNullOrEmpty(productVersionId)))
                {
                    // This runs when the last line read needed no download, had at least three
                    // fields, carried the special version string and had no subject update. It
                    // writes a ShowElement value into DsProductReference.xml.
                    ds_product_reference = this._eduOfficeInfo.AppDataPath + (this._eduOfficeInfo.AppDataPath.EndsWith("\\") ? "" : "\\") + "DsProductReference.xml";
                    try
                    {
                        var doc_reference = new XmlDocument();
                        doc_reference.Load(ds_product_reference);
                        XmlNodeList ds_product_reference_nodeList = doc_reference.SelectNodes("/DsProduct");
                        if (ds_product_reference_nodeList.Count > 0)
                        {
                            String thVersion = string.Empty;

                            // showElement is set only if the add-in branch above read it during
                            // this run; otherwise the fixed default is written.
                            if (string.IsNullOrEmpty(showElement))
                            {
                                thVersion = "111111";
                            }
                            else
                            {
                                thVersion = showElement;
                            }
                            foreach (XmlNode node_reference in ds_product_reference_nodeList)
                            {
                                node_reference.Attributes["ShowElement"].Value = thVersion;
                            }
                        }
                        // Any failure while loading or saving this file is ignored, so the cleanup
                        // below still runs.
                        doc_reference.Save(ds_product_reference);

                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                InfoLog.Write(ex.Message, false);
            }
            finally
            {
                // The reader is closed before the stream. Both must be closed before the version
                // file can be deleted below.
                if (sr != null)
                {
                    sr.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
                //清理善后工作
                try
                {
                    // The downloaded version file is always removed, but its GUID folder is not.
                    if (File.Exists(pathVersion))
                    {
                        File.Delete(pathVersion);
                    }
                    // Only a zip and its unpack folder are deleted. Other downloads stay in place,
                    // so a package started above still has its file; a cleanup error is logged and
                    // the close still follows.
                    if (pathZip.ToLower().EndsWith(".zip"))
                    {
                        //将zip文件删除！
                        if (File.Exists(pathZip))
                        {
                            File.Delete(pathZip);
                        }
                        Directory.Delete(tempPath, true);
                    }
                }
                catch (Exception ex)
                {
                    InfoLog.Write(ex.Message, false);
                }
            }//----FinallyEnd----

            //关闭进程
            this.Invoke(this.ProcClose);
        }//endfunction

        #region office版本

        /// <summary>
        /// 取word的版本
        /// </summary>
        /// <returns></returns>
        string GetOfficeVersion()
        {
            // The default value under Word.Application\CurVer looks like "Word.Application.14".
            // The two characters after the last dot, "14", are returned.
            String r_value = String.Empty;
            RegistryKey _rk_Root, _rk_Sub;
            _rk_Root = _rk_Sub = Registry.ClassesRoot;
            try
            {
                // A missing key makes OpenSubKey return null. The call on it then throws, the
                // exception is swallowed and the empty string is returned.
                _rk_Sub = _rk_Root.OpenSubKey(@"Word.Application\CurVer", false);
                object _o_FullVersion = _rk_Sub.GetValue(null, "获取Office版本失败");
                // If the default value is missing, the fallback text contains no dot. LastIndexOf
                // then returns -1 and its first two characters are taken, which match none of the
                // version branches.
                r_value = _o_FullVersion.ToString().Substring(_o_FullVersion.ToString().LastIndexOf(".") + 1, 2);
            }
            catch (System.Security.SecurityException)
            {
            }
            catch (System.Exception)
            {
            }
            finally
            {
                if (_rk_Sub != null)
                {
                    _rk_Sub.Dispose();
                }
            }
            return r_value;
        }

        /// <summary>
        /// 判断Office是否是64位
        /// </summary>
        /// <returns></returns>
        public bool IsOffice64()
        {
            object _o_FullVersion;
            string _WordVersion = "";

            RegistryKey _rk_Root, _rk_Sub;
            _rk_Root = _rk_Sub = Registry.ClassesRoot;
            try
            {
                // This step repeats GetOfficeVersion's lookup to find the major version, which is
                // used to build the Outlook key below.
                _rk_Sub = _rk_Root.OpenSubKey(@"Word.Application\CurVer", false);
                _o_FullVersion = _rk_Sub.GetValue(null, "获取Office版本失败");
                _WordVersion = _o_FullVersion.ToString().Substring(_o_FullVersion.ToString().LastIndexOf(".") + 1, 2);
            }
            catch (System.Security.SecurityException)
            {
            }
            catch (System.Exception)
            {
            }
            finally
            {
                if (_rk_Sub != null)
                {
                    _rk_Sub.Dispose();
                }
            }
            bool _r_is64 = false;
            _rk_Root = _rk_Sub = Registry.LocalMachine;
            try
            {
                RegistryKey _rk_OutlookVersion = null;
                // For version "14" the key is "SOFTWARE\Microsoft\Office\14.0\Outlook" under the
                // local machine hive.
                string _WordKey = @"SOFTWARE\Microsoft\Office\" + _WordVersion + ".0" + @"\Outlook";
                _rk_Sub = _rk_OutlookVersion = _rk_Root.OpenSubKey(_WordKey, false);
                // A missing Bitness value yields "x86". Any value containing "64", such as "x64",
                // reports 64-bit Office, and any failure leaves the result false.
                _o_FullVersion = _rk_OutlookVersion.GetValue("Bitness", "x86");
                if (_o_FullVersion.ToString().IndexOf("64") != -1)
                {
                    _r_is64 = true;
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                if (_rk_Sub != null)
                {
                    _rk_Sub.Dispose();
                }
            }
            return _r_is64;
        }
        #endregion office版本

        /// <summary>
        /// 关闭窗体
        /// </summary>
        public delegate void DeleClose();

        ///<summary>
        /// 声明执行关闭窗体的委托
        /// </summary>
        public DeleClose ProcClose;

        #endregion

        #region windows

        /// <summary>
        /// 清理资源
        /// </summary>
        /// <param name="disposing">为 true 则释放托管资源和非托管资源；为 false 则仅释放非托管资源</param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is released here; the downloader and Office information
            // objects are not disposed.
            if (disposing && (components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// 设计器支持所需的方法
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // EduOfficeUpdateToolForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(0, 0);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "EduOfficeUpdateToolForm";
            this.ShowInTaskbar = false;
            this.Text = "EduOffice更新工具";
            this.TransparencyKey = System.Drawing.SystemColors.Control;
            this.Load += new System.EventHandler(this.EduOfficeUpdateToolFormLoad);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// 下载文件对象
        /// </summary>
        private FileDownload.FileDownload _fileDownload;
        /// <summary>
        /// 获取office信息
        /// </summary>
        private EduOfficeInfo _eduOfficeInfo;
    }

}//endnamespace
