/*
 * Supplies fixed drop-down lists of strings for the property grid. A shared abstract
 * StringConverter reports that standard values exist and are exclusive, so the designer offers
 * only the listed entries, and each subclass supplies its list through Values. The baud rate list
 * is taken from the keys of the CAN baud rate table, so it follows that table; the frame format,
 * frame type and filter lists are literals.
 */
using SOLRAVO;
using System.ComponentModel;
using System.Linq;

namespace DORDEVIO.Converter
{
    /// <summary>
    /// 设计器下拉列表：给定的固定值
    /// </summary>
    public abstract class StandardValuesConverter : StringConverter
    {
        protected abstract string[] Values { get; }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Values is read on every call, so a subclass may build a new array each time, as all
            // of these do.
            return new StandardValuesCollection(Values);
        }
    }

    /// <summary>
    /// CANDataProc 支持的波特率
    /// </summary>
    public class BaudRateListConverter : StandardValuesConverter
    {
        protected override string[] Values { get { return CANDataProc.BaudRates.Keys.ToArray(); } }
    }

    /// <summary>
    /// 帧格式
    /// </summary>
    public class FrameformatConvert : StandardValuesConverter
    {
        protected override string[] Values { get { return new[] { "Standard", "Extended" }; } }
    }

    /// <summary>
    /// 帧类型
    /// </summary>
    public class FrameTypeConverter : StandardValuesConverter
    {
        protected override string[] Values { get { return new[] { "Data frame", "Remote frame" }; } }
    }

    /// <summary>
    /// 滤波方式（DALRALIX_CAN_Ctrl.Init 把 "Single Filter" 传为1，其它为0）
    /// </summary>
    public class FilterMthodsConvert : StandardValuesConverter
    {
        protected override string[] Values { get { return new[] { "Single Filter", "Dual Filter" }; } }
    }
}
