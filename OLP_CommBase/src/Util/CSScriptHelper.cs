/*
 * Compiles one C# script file in memory on first use and calls a named method of a class in it by
 * reflection. Execute calls Compile every time, and Compile returns the cached assembly once one
 * has compiled. A missing file or a compile error is logged and yields null, and since nothing is
 * cached then, the next Execute tries again. The lock keeps concurrent callers from compiling the
 * same file twice. Every failure in Execute is logged and returned as null.
 */
using Microsoft.CSharp;
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Reflection;

namespace OLP_CommBase.Util
{
    /// <summary>
    /// 执行C#脚本文件中指定类的方法；脚本在第一次执行时编译一次
    /// </summary>
    public class CSScriptHelper
    {
        private string m_ScriptFile { get; set; }

        private Assembly m_Assembly { get; set; }

        private readonly object m_Lock = new object();

        /// <summary>
        /// 脚本文件，路径解析见 BaseUtil.GetConfigFilePath
        /// </summary>
        public CSScriptHelper(string fileName)
        {
            // The path is resolved once here; the file itself is only read when Compile first
            // runs.
            m_ScriptFile = BaseUtil.GetConfigFilePath(fileName);
        }

        /// <summary>
        /// 执行脚本中类的方法，失败时记录日志并返回null
        /// </summary>
        public object Execute(string className, string methodName, params object[] args)
        {
            try
            {
                Assembly assembly = Compile();
                if (assembly == null)
                {
                    return null;
                }

                // Matches either the simple name or the namespace-qualified name; if several types
                // share a simple name, the first one found is used.
                Type type = assembly.GetTypes().FirstOrDefault(t => t.Name == className || t.FullName == className);
                MethodInfo method = type == null ? null : type.GetMethod(methodName);
                if (method == null)
                {
                    Log.Error(string.Format("Script {0}: {1}.{2} not found", m_ScriptFile, className, methodName));
                    return null;
                }

                // An instance method gets a new object from the parameterless constructor on every
                // call, so instance fields keep no state between calls.
                return method.Invoke(method.IsStatic ? null : Activator.CreateInstance(type), args);
            }
            catch (Exception ex)
            {
                // Invoke wraps an exception thrown by the script in a TargetInvocationException,
                // so the inner message is the one logged.
                Log.Error(string.Format("Script {0}: {1}.{2} failed, Ex:{3}", m_ScriptFile, className, methodName,
                    (ex.InnerException ?? ex).Message));
                return null;
            }
        }

        private Assembly Compile()
        {
            lock (m_Lock)
            {
                if (m_Assembly != null)
                {
                    return m_Assembly;
                }

                if (!File.Exists(m_ScriptFile))
                {
                    Log.Error(string.Format("Script {0} not found", m_ScriptFile));
                    return null;
                }

                // Only these two assemblies are referenced besides mscorlib, so a script can use
                // nothing outside them.
                CompilerParameters parameters = new CompilerParameters(new[] { "System.dll", "System.Core.dll" });
                parameters.GenerateInMemory = true;
                CompilerResults results;
                using (CSharpCodeProvider provider = new CSharpCodeProvider())
                {
                    results = provider.CompileAssemblyFromFile(parameters, m_ScriptFile);
                }

                if (results.Errors.HasErrors)
                {
                    Log.Error(string.Format("Script {0} does not compile: {1}", m_ScriptFile,
                        string.Join("; ", results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.ToString()))));
                    return null;
                }

                // Cached only after a compile with no errors; warnings alone do not stop it.
                m_Assembly = results.CompiledAssembly;
                return m_Assembly;
            }
        }
    }
}
