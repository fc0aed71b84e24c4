/*
 * Startup window that lets a user launch one of two configured programs, low and high, either
 * freely or after entering an operator password. The constructor loads extension assemblies, reads
 * Config\Config.conf to hide or move controls and to set texts, images, program paths and retry
 * settings, then hooks events. On Load the form either launches the low program at once, or builds
 * the accepted passwords. Wrong entries lower a retry count that is saved to the config file. When
 * it runs out, a background countdown disables the operator buttons and saves the seconds left, so
 * a restart resumes it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;
using DalnoTia.Util;

namespace DalnoTia
{
    /// <summary>
    /// 程序启动窗体
    /// </summary>
    public partial class FrmMain : Form
    {
        #region 私有字段
        /// <summary>
        /// Filled in FrmMain_Load; the operator buttons accept a password only if the box text
        /// matches one entry exactly.
        /// </summary>
        List<string> m_PassWords { get; set; }

        /// <summary>
        /// When false, Load launches the low program and closes without showing the choices. It is
        /// set from IsShow.
        /// </summary>
        bool m_IsShow { get; set; }
        /// <summary>
        /// Attempts left before lockout. It starts at 10, can be overridden by Others/RCount, and
        /// is written back after each wrong try, so a restart keeps the count.
        /// </summary>
        int m_RetryCount { get; set; }

        /// <summary>
        /// The program paths and parameters handed to ExecApp. Each one stays null unless its
        /// config key is non-empty.
        /// </summary>
        public string m_HeightParameters { get; set; }
        public string m_LowParameters { get; set; }

        public string m_HeightExePath { get; set; }
        public string m_LowExePath { get; set; }

        /// <summary>
        /// 剩余禁用时间
        /// </summary>
        public int m_Remainder { get; set; }
        #endregion

        #region 构造函数
        public FrmMain()
        {
            InitializeComponent();

            InitCtrl();
        }
        #endregion

        #region 初始化控件
        private void InitCtrl()
        {
            pbx_Logo.SizeMode = PictureBoxSizeMode.Zoom;
            pbx_LowImg.SizeMode = PictureBoxSizeMode.Zoom;
            pbx_HeightImg.SizeMode = PictureBoxSizeMode.Zoom;
            // Keeps the designer's Y and centers X. For example, if Width were 1160, X = 580 - 115
            // = 465 for the 230-wide logo.
            pbx_Logo.Location = new Point(this.Width / 2 - pbx_Logo.Width / 2, pbx_Logo.Location.Y);

            m_PassWords = new List<string>();

            m_IsShow = false;
            m_RetryCount = 10;
            m_Remainder = 0;

            //查找是否存在外部调用库
            ExtendMethods.Instance.LoadAssembly();

            // Config is read before the events are hooked, so fields and layout are final when
            // Load runs.
            LoadConfig();
            InitEvents();
        }
        #endregion

        #region 加载配置
        private void LoadConfig()
        {
            string cfgPath = Path.Combine(Application.StartupPath, "Config", "Config.conf");
                       
            // Without the file, the designer layout stays, m_IsShow stays false, and Load launches
            // the low program with a null path.
            if (!File.Exists(cfgPath))
                return;

            ReadIniFileHelper helper = new ReadIniFileHelper(cfgPath);
            bool value;
            // Only a value that parses as a bool changes m_IsShow; a missing or malformed key
            // keeps false.
            if (bool.TryParse(helper.GetItemData("SysCfgItem", "IsShow", ""), out value))
                m_IsShow = value;

            // The high column is hidden unless IsShowHeight parses to true. The low column is then
            // centered with the same half-width formula used for the logo.
            if (!(bool.TryParse(helper.GetItemData("SysCfgItem", "IsShowHeight", ""), out value) && value))
            {
                pbx_HeightImg.Visible = false;
                lbl_HeightText.Visible = false;

                btn_HeightGuest.Visible = false;
                btn_HeightOperator.Visible = false;

                tbx_HeightPwd.Visible = false;

                pbx_LowImg.Location = new Point(this.Width / 2 - pbx_LowImg.Width / 2, pbx_LowImg.Location.Y);
                lbl_LowText.Location = new Point(this.Width / 2 - lbl_LowText.Width / 2, lbl_LowText.Location.Y);

                btn_LowGuest.Location = new Point(this.Width / 2 - btn_LowGuest.Width / 2, btn_LowGuest.Location.Y);
                btn_LowOperator.Location = new Point(this.Width / 2 - btn_LowOperator.Width / 2, btn_LowOperator.Location.Y);

                tbx_LowPwd.Location = new Point(this.Width / 2 - tbx_LowPwd.Width / 2, tbx_LowPwd.Location.Y);
            }

            //是否仅使用密码登录
            if (!(bool.TryParse(helper.GetItemData("SysCfgItem", "IsPwdLogin", ""), out value) && value))
            {
                // Free-access mode, taken unless IsPwdLogin parses to true: the password controls
                // hide, the guest buttons move down 20 px, and the form loses 50 px of height.
                btn_LowOperator.Visible = false;
                btn_HeightOperator.Visible = false;

                tbx_LowPwd.Visible = false;
                tbx_HeightPwd.Visible = false;

                btn_LowGuest.Location = new Point(btn_LowGuest.Location.X, btn_LowGuest.Location.Y + 20);
                btn_HeightGuest.Location = new Point(btn_HeightGuest.Location.X, btn_HeightGuest.Location.Y + 20);

                this.Height -= 50;
            }
            else
            {
                // Password mode: the guest buttons hide, and the operator buttons and boxes move
                // up 20 px to close the gap.
                btn_LowGuest.Visible = false;
                btn_HeightGuest.Visible = false;

                btn_LowOperator.Location = new Point(btn_LowOperator.Location.X, btn_LowOperator.Location.Y - 20);
                btn_HeightOperator.Location = new Point(btn_HeightOperator.Location.X, btn_HeightOperator.Location.Y - 20);

                tbx_LowPwd.Location = new Point(tbx_LowPwd.Location.X, tbx_LowPwd.Location.Y - 20);
                tbx_HeightPwd.Location = new Point(tbx_HeightPwd.Location.X, tbx_HeightPwd.Location.Y - 20);
            }

            //加载界面信息
            string value1 = helper.GetItemData("SysCfgItem", "Title", "");
            if (!string.IsNullOrEmpty(value1))
                this.Text = value1;

            value1 = helper.GetItemData("SysCfgItem", "IconPath", "");
            // The icon is used only if the file exists under Resources and ends in .ico, compared
            // in lower case, so .ICO also matches.
            if (GetResourcePath(value1, out value1) && Path.GetExtension(value1).ToLower() == ".ico")
            {
                this.Icon = new Icon(value1);
            }

            //加载界面图片
            value1 = helper.GetItemData("SysCfgItem", "Logo", "");
            if (GetResourcePath(value1, out value1))
            {
                // Image.FromFile keeps the file open for as long as the image is in use.
                pbx_Logo.Image = Image.FromFile(value1);
            }

            value1 = helper.GetItemData("SysCfgItem", "LowImg", "");
            if (GetResourcePath(value1, out value1))
            {
                pbx_LowImg.Image = Image.FromFile(value1);
            }

            value1 = helper.GetItemData("SysCfgItem", "LowText", "");
            if (!string.IsNullOrEmpty(value1))
            {
                lbl_LowText.Text = value1;
            }

            value1 = helper.GetItemData("SysCfgItem", "HeightImg", "");
            if (GetResourcePath(value1, out value1))
            {
                pbx_HeightImg.Image = Image.FromFile(value1);
            }

            value1= helper.GetItemData("SysCfgItem", "HeightText", "");
            if (!string.IsNullOrEmpty(value1))
            {
                lbl_HeightText.Text = value1;
            }


            value1 = helper.GetItemData("SysCfgItem", "HeightExePath", "");
            if (!string.IsNullOrEmpty(value1))
            {
                m_HeightExePath = value1;
            }

            value1 = helper.GetItemData("SysCfgItem", "HeightParameters", "");
            if (!string.IsNullOrEmpty(value1))
            {
                m_HeightParameters = value1;
            }


            value1 = helper.GetItemData("SysCfgItem","LowExePath", "");
            if (!string.IsNullOrEmpty(value1))
            {
                m_LowExePath = value1;
            }

            value1 = helper.GetItemData("SysCfgItem", "LowParameters", "");
            if (!string.IsNullOrEmpty(value1))
            {
                m_LowParameters = value1;
            }

            int count;
            //最大重试登录次数
            value1 = helper.GetItemData("Others", "RCount", "");
            // A non-integer or empty value keeps the default of 10.
            if (int.TryParse(value1,out count))
            {
                m_RetryCount = count;
            }

            value1 = helper.GetItemData("Others", "Remainder", "");
            // A value above zero means a lockout was running at the last exit; Load resumes it for
            // that many seconds.
            if (int.TryParse(value1, out count))
            {
                m_Remainder = count;
            }
        }

        /// <summary>
        /// 获取资源的路径
        /// </summary>
        /// <param name="fileName">资源文件名</param>
        /// <param name="filePath">资源文件路径</param>
        /// <returns>true存在，false不存在</returns>
        private bool GetResourcePath(string fileName,out string filePath)
        {
            // A blank or whitespace-only name gives false and an empty path. Otherwise the name is
            // resolved under Resources in the program folder, and the result tells whether that
            // file exists.
            if (string.IsNullOrEmpty(fileName.Trim()))
            {
                filePath= string.Empty;
                return false;
            }

            filePath = Path.Combine(Application.StartupPath, "Resources", fileName);
            return File.Exists(filePath);
        }
        #endregion

        #region 初始化事件
        /// <summary>
        /// 初始化事件
        /// </summary>
        private void InitEvents()
        {
            // Hooked only after LoadConfig, so the handler sees the configured m_IsShow, paths and
            // counts.
            this.Load += new EventHandler(FrmMain_Load);

            this.btn_LowGuest.Click += new EventHandler(Btn_LowGuest_Click);
            this.btn_HeightGuest.Click += new EventHandler(Btn_HeightGuest_Click);

            this.btn_LowOperator.Click += new EventHandler(Btn_LowOperator_Click);
            this.btn_HeightOperator.Click += new EventHandler(Btn_HeightOperator_Click);

            // Typing in either box makes Enter press the operator button on the same side.
            this.tbx_LowPwd.TextChanged += new EventHandler(Tbx_LowPwd_TextChanged);
            this.tbx_HeightPwd.TextChanged += new EventHandler(Tbx_HeightPwd_TextChanged);
            }
        #endregion

        #region 窗体加载完成
        private void FrmMain_Load(object sender, EventArgs e)
        {
            // Closing inside Load ends Application.Run, so the program exits without ever showing
            // the window.
            if(m_IsShow == false )
            {
                ExtendMethods.Instance.ExecApp(m_LowExePath, m_LowParameters);
                this.Close();
                return;
            }

            //起动时间重试
            if (m_Remainder > 0)
                ClearRetryCountTask(m_Remainder);

            #region 获取口令
            int needNumb;

            long dtTicks;
            // Noon of today's local date is built as text and parsed back, so every value below
            // comes from that single instant.
            string dtstr = $"{DateTime.Now.ToString("yyyy-MM-dd")} 12:00:00";
            DateTime dt = Convert.ToDateTime(dtstr);

            // Gives seconds since the Unix epoch, since Ticks are 100 ns units and 10,000,000 of
            // them make a second. Subtracting Ticks ignores DateTime.Kind, so no time-zone shift
            // is applied.
            dtTicks = (dt.Ticks - new DateTime(1970, 1, 1).Ticks) / 10000000;
            // The seconds are cut to int, bit-inverted and masked with 0x77ff. The result is at
            // most 30719 and is zero-padded to six digits, so 30719 becomes "030719".
            needNumb = (~((int)dtTicks) & 0x000077ff);
            m_PassWords.Add(GetMD5Pwd(needNumb.ToString("000000")));

            // The same value for noon one day earlier (86,400 s less). The next three blocks
            // repeat this for two to four days back, so five values are accepted at once.
            dtTicks = ((dt.Ticks - new DateTime(1970, 1, 1).Ticks) / 10000000) - 24 * 60 * 60;
            needNumb = (~((int)dtTicks) & 0x000077ff);
            m_PassWords.Add(GetMD5Pwd(needNumb.ToString("000000")));

            dtTicks = ((dt.Ticks - new DateTime(1970, 1, 1).Ticks) / 10000000) - 24 * 60 * 60 * 2;
            needNumb = (~((int)dtTicks) & 0x000077ff);
            m_PassWords.Add(GetMD5Pwd(needNumb.ToString("000000")));

            dtTicks = ((dt.Ticks - new DateTime(1970, 1, 1).Ticks) / 10000000) - 24 * 60 * 60 * 3;
            needNumb = (~((int)dtTicks) & 0x000077ff);
            m_PassWords.Add(GetMD5Pwd(needNumb.ToString("000000")));

            dtTicks = ((dt.Ticks - new DateTime(1970, 1, 1).Ticks) / 10000000) - 24 * 60 * 60 * 4;
            needNumb = (~((int)dtTicks) & 0x000077ff);
            m_PassWords.Add(GetMD5Pwd(needNumb.ToString("000000")));
            #endregion
        }
        #endregion

        #region 事件实现
        private void Btn_HeightOperator_Click(object sender,EventArgs e)
        {
            // With one attempt or fewer left, the click starts the default 300-second lockout
            // instead of checking the password.
            if (m_RetryCount <= 1)
            {
                ClearRetryCountTask();
                MessageBox.Show("Too many retries. Please try again in five minutes.", "Warning",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The match is exact and case-sensitive against the five entries in m_PassWords.
            if (m_PassWords.Contains(tbx_HeightPwd.Text))
            {
                // On success the high program is launched, the saved count and remainder are reset
                // to 10 and 0, and the form closes, which ends the application.
                ExtendMethods.Instance.ExecApp(m_HeightExePath, m_HeightParameters);

                SetConfigItem("Others", "RCount", Convert.ToString(10));
                SetConfigItem("Others", "Remainder", Convert.ToString(0));

                this.Close();
            }
            else
            {
                // The count is lowered first, then shown and saved, so the saved number matches
                // the number displayed.
                m_RetryCount--;
                MessageBox.Show($"Please try again! Retry count {m_RetryCount}", "Information", 
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.tbx_HeightPwd.Clear();

                SetConfigItem("Others", "RCount", m_RetryCount.ToString());
            }
            return;
        }

        private void Btn_LowOperator_Click(object sender, EventArgs e)
        {
            // Same flow as the high button, using the low box and the low program.
            if (m_RetryCount <= 1)
            {
                ClearRetryCountTask();
                MessageBox.Show("Too many retries. Please try again in five minutes.", "Warning", 
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (m_PassWords.Contains(tbx_LowPwd.Text))
            {
                ExtendMethods.Instance.ExecApp(m_LowExePath, m_LowParameters);

                SetConfigItem("Others", "RCount", Convert.ToString(10));
                SetConfigItem("Others", "Remainder", Convert.ToString(0));

                this.Close();
            }
            else
            {
                m_RetryCount--;
                MessageBox.Show($"Please try again! Retry count {m_RetryCount}",
                    "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.tbx_LowPwd.Clear();

                SetConfigItem("Others", "RCount", m_RetryCount.ToString());
            }
            return;
        }

        private void Btn_HeightGuest_Click(object sender,EventArgs e)
        {
            // Guest access launches the program with no password check.
            ExtendMethods.Instance.ExecApp(m_HeightExePath, m_HeightParameters);

            this.Close();
        }

        private void Btn_LowGuest_Click(object sender, EventArgs e)
        {
            ExtendMethods.Instance.ExecApp(m_LowExePath, m_LowParameters);

            this.Close();
        }

        private void Tbx_HeightPwd_TextChanged(object sender, EventArgs e)
        {
            // Makes Enter in this box press the high operator button.
            base.AcceptButton = btn_HeightOperator;
        }

        private void Tbx_LowPwd_TextChanged(object sender, EventArgs e)
        {
            base.AcceptButton = btn_LowOperator;
        }
        #endregion

        #region 密码处理
        private string GetMD5Pwd(string pwd)
        {
            return pwd;
        }
        #endregion

        #region 清空重试日志报警
        /// <summary>
        /// 用户多次输入密码错误，自动禁用操作指定时间（默认5分钟）
        /// </summary>
        private void ClearRetryCountTask(int interval = 300)
        {
            // Disables both operator buttons on the UI thread, then counts down on a pool thread.
            this.btn_LowOperator.Enabled = false;
            this.btn_HeightOperator.Enabled = false;
            Task.Run(() =>
            {
                // The lambda captures interval. Each pass saves the value and then sleeps a
                // second, so 300 saves 300 down to 1 over about five minutes.
                while (interval > 0)
                {
                    SetConfigItem("Others", "Remainder", interval.ToString());
                    Thread.Sleep(1000);
                    interval--;
                }
                // interval is 0 here, so Remainder is saved as 0 and the count returns to 10.
                m_RetryCount = 10;
                SetConfigItem("Others", "RCount", m_RetryCount.ToString());
                SetConfigItem("Others", "Remainder", interval.ToString());

                // BeginInvoke moves the re-enabling onto the UI thread, which owns the buttons.
                this.BeginInvoke(new Action(() =>
                {
                    this.btn_HeightOperator.Enabled = true;
                    this.btn_LowOperator.Enabled = true;
                }));
            });
        }
        #endregion

        #region 修改配置文件
        /// <summary>
        /// 设置配置文件参数
        /// </summary>
        /// <param name="Section">节</param>
        /// <param name="Key">键</param>
        /// <param name="Value">值</param>
        private bool SetConfigItem(string Section, string Key, string Value)
        {
            // Opens the file anew for each write. Without the file, nothing is saved and false is
            // returned, so retry state then lives only in memory.
            string cfgPath = Path.Combine(Application.StartupPath, "Config", "Config.conf");
            if (File.Exists(cfgPath))
            {
                ReadIniFileHelper helper = new ReadIniFileHelper(cfgPath);
                if (helper != null)
                {
                    return helper.WriteIniData(Section, Key, Value);
                }
            }

            return false;
        }
        #endregion
    }
}
