using System.Diagnostics;

/// <summary>
/// Script run by CSScriptHelper for DalnoTia.ExtendMethods and OLP_CommTools.CommUtils.GetScriptInstance.
/// </summary>
public class ExecMethods
{
    /// <summary>
    /// 启动指定程序
    /// </summary>
    public void ExecApp(string exeName, string parameters)
    {
        Process.Start(new ProcessStartInfo(exeName, parameters) { UseShellExecute = false });
    }
}
