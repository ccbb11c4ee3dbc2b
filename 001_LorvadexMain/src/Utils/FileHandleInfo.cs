namespace LorvadexMain.Utils
{
    public enum DoActionType
    {
        /// <summary>
        /// -1 keeps "not decided yet" apart from Ignore, which is 0 and the default of the enum.
        /// </summary>
        Unknown = -1,    //默认值作为未知类型
        Ignore = 0,   //忽略此项    其他类型就不要选中
        Delete = 1,   //删除        
        Clean = 2     //清除怀疑区域
    }

    /// <summary>
    /// 文件扩展属性
    /// </summary>
    public enum FileExtendType
    {
        ExtendTypeNone = 0,//常规
        /// <summary>
        /// These values start at 50 and differ from ScanResultDataType; do not cast one to the
        /// other.
        /// </summary>
        ExtendTypeHasMacro = 50,//含宏
        ExtendTypeEncrypted = 51,//加密文件
        ExtendTypeBADFILE = 52,//坏文件
        ExtendTypeBigFile = 53,//大文件
    }

    /// <summary>
    /// 文件白名单黑名单状态
    /// </summary>
    public enum FileWhiteBlackGrayStatus
    {
        Gray, //不存在白名单或者黑名单
        White, // 白名单
        Black, // 黑名单
    }

    /// <summary>
    /// 清除扫描结果数据类型ID
    /// </summary>
    public enum ScanResultDataType
    {
        /// <summary>
        /// None is 0, so a default-initialized value means a normal file.
        /// </summary>
        None = 0,//正常
        Virus = 1,//病毒
        Encrypted = 2,//加密文件
        BadFile = 3,//受损
        /// <summary>
        /// BigFile and MemoryVirus have no list in WorkResultClassification and are not stored
        /// there.
        /// </summary>
        BigFile = 4,//大文件
        Suspicious = 5,//疑似病毒
        MemoryVirus = 6,//内存病毒
    }
}
