/*
 * Loads extension assemblies from External\Dll under the program folder and starts outside
 * programs by reflection through a helper type in OLP_CommBase.dll. One shared instance keeps the
 * OLP_CommBase assembly: LoadAssembly sets it at startup, and ExecApp loads it on demand if it is
 * still null. ExecApp then builds the helper with the path to Config\ExtendMethods.cs and calls
 * its Execute method, passing the class name, the method name and the program name and parameters.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace DalnoTia
{
    /// <summary>
    /// 外部调用动态库
    /// </summary>
    public class ExtendMethods
    {
        #region 成员
        /// <summary>
        /// Holds OLP_CommBase.dll once it is loaded; it stays null if that file is missing.
        /// </summary>
        public Assembly m_Assembly { get; set; }
        #endregion

        #region 单例模式
        private static ExtendMethods m_Instance { get; set; }

        /// <summary>
        /// Created on first read, without locking.
        /// </summary>
        public static ExtendMethods Instance
        {
            get
            {
                if (m_Instance == null)
                    m_Instance = new ExtendMethods();
                return m_Instance;
            }
        }
        #endregion

        #region 构造函数
        public ExtendMethods()
        {
            this.m_Assembly = null;
        }
        #endregion

        #region 加载程序集
        /// <summary>
        /// 加载程序集
        /// </summary>
        public void LoadAssembly()
        {
            // The program's folder, like Config.conf, so a start from another folder finds it too.
            string path = Path.Combine(Application.StartupPath, "External", "Dll");
            if (!Directory.Exists(path))
                return;

            //查找是否存在CSScriptHelper类库
            foreach (string filefullname in Directory.GetFiles(path, "*.dll"))
            {
                // Every dll in the folder is loaded into the process, but only OLP_CommBase.dll is
                // kept for ExecApp.
                if (Path.GetFileName(filefullname) == "OLP_CommBase.dll")
                    this.m_Assembly = Assembly.LoadFrom(filefullname);
                else
                    Assembly.LoadFrom(filefullname);
            }
        }
        #endregion

        #region 执行外部程序
        /// <summary>
        /// 执行外部程序
        /// </summary>
        public void ExecApp(string exeName, string parameters)
        {
            // Tries the fixed path again in case LoadAssembly found no folder or no match; if the
            // file is absent, ExecApp returns without doing anything.
            if (this.m_Assembly == null)
            {
                string path = Path.Combine(Application.StartupPath, "External", "Dll", "OLP_CommBase.dll");
                if (!File.Exists(path))
                    return;
                this.m_Assembly = Assembly.LoadFrom(path);
            }


            // 执行Exe
            Type type = this.m_Assembly.GetType("OLP_CommBase.Util.CSScriptHelper");
            if (type == null)
                return;
            // The helper type needs a public constructor that takes one string, here the path to
            // Config\ExtendMethods.cs.
            object scriptHelper = type.GetConstructor(new Type[] { typeof(string) }).Invoke(new object[] { Path.Combine(Application.StartupPath, "Config", "ExtendMethods.cs") });
            MethodInfo methodInfo = type.GetMethod("Execute", new Type[] { typeof(string), typeof(string), typeof(object[]) });
            // Calls Execute(string, string, object[]) with ExecMethods, ExecApp and an array
            // holding exeName and parameters; null values from unset config keys are passed on as
            // they are.
            methodInfo.Invoke(scriptHelper, new object[] { "ExecMethods", "ExecApp", new object[] { exeName, parameters } });
        }
        #endregion
    }
}
