namespace FirmwareUpload {
    /// <summary>
    /// 外部程序执行
    /// </summary>
    public delegate void DelReadStdOutput(string result);

    /// <summary>
    /// 外部程序执行
    /// </summary>
    public delegate void DelReadErrOutput(string result);
}
