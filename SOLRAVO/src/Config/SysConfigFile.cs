/*
 * Turns the JSON config into per-section units for the serial or CAN processors and seeds the
 * shared data set. Each read parses the whole file again and keeps only object-valued top-level
 * entries, sorting them into serial or CAN by whether they carry an "ID" key. Inside a section,
 * plain values form the send parameters, and object values form the receive items, whose Method
 * text ParseMethod splits into fields. FillDataSet is then called per unit to give every property
 * a slot before any decoding.
 */
using Newtonsoft.Json.Linq;
using OLP_CommBase.Util;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SOLRAVO.Config
{
    /// <summary>
    /// Reads SysConfig.conf: a JSON object keyed by section name. Each section holds its send
    /// parameters (fields of SerialSendParamSet, or CanSendParamSet for a CAN section, which has
    /// an "ID") and its received properties keyed by property name, each an object whose Method
    /// text is "MethodName,OffSetAddr,DataLen,OffSet,Ratio,BigEnd" (trailing values optional).
    /// </summary>
    public static class SysConfigFile
    {
        public static Dictionary<string, SerialCommDataUnit> ReadSerial(string fileName)
        {
            Dictionary<string, SerialCommDataUnit> units = new Dictionary<string, SerialCommDataUnit>();
            foreach (JProperty section in Sections(fileName, false))
            {
                // SectionName is set after ToObject, so a "SectionName" key in the JSON is
                // replaced by the section's own key.
                SerialSendParamSet sendParam = SendPart(section).ToObject<SerialSendParamSet>();
                sendParam.SectionName = section.Name;
                SerialCommDataUnit unit = new SerialCommDataUnit(sendParam);
                foreach (JProperty prop in RecvPart(section))
                {
                    SerialRecvDataItem item = prop.Value.ToObject<SerialRecvDataItem>();
                    // A missing Enable reads as null and is taken as true, so items are on unless
                    // the file says otherwise.
                    unit.RecvParamItems.Add(ParseMethod(new RecvParamSet { PropName = prop.Name, Enable = item.Enable ?? true }, item.Method));
                }
                units.Add(section.Name, unit);
            }
            return units;
        }

        public static Dictionary<string, CANCommDataUnit> ReadCan(string fileName)
        {
            Dictionary<string, CANCommDataUnit> units = new Dictionary<string, CANCommDataUnit>();
            foreach (JProperty section in Sections(fileName, true))
            {
                CanSendParamSet sendParam = SendPart(section).ToObject<CanSendParamSet>();
                sendParam.SectionName = section.Name;
                CANCommDataUnit unit = new CANCommDataUnit(sendParam);
                foreach (JProperty prop in RecvPart(section))
                {
                    CanRecvDataItem item = prop.Value.ToObject<CanRecvDataItem>();
                    // FuncCode1 and FuncCode2 are copied as read and stay null when the file
                    // leaves them out.
                    unit.RecvParamItems.Add(ParseMethod(new CanRecvParamSet { PropName = prop.Name, Enable = item.Enable ?? true,
                        FuncCode1 = item.FuncCode1, FuncCode2 = item.FuncCode2 }, item.Method));
                }
                units.Add(section.Name, unit);
            }
            return units;
        }

        /// <summary>
        /// Adds every section and property to the data set (values start null); existing entries stay.
        /// </summary>
        public static void FillDataSet(Dictionary<string, Dictionary<string, object>> dataSet, string sectionName, IEnumerable<RecvParamSet> items)
        {
            // Existing sections and properties are left untouched, so units sharing a section name
            // merge into one entry, and values already decoded survive a second fill.
            if (!dataSet.ContainsKey(sectionName))
            {
                dataSet.Add(sectionName, new Dictionary<string, object>());
            }
            foreach (RecvParamSet item in items)
            {
                if (!dataSet[sectionName].ContainsKey(item.PropName))
                {
                    dataSet[sectionName].Add(item.PropName, null);
                }
            }
        }

        private static IEnumerable<JProperty> Sections(string fileName, bool can)
        {
            JObject root = JObject.Parse(File.ReadAllText(BaseUtil.GetConfigFilePath(fileName)));
            // Serial sections are those without an "ID" key and CAN sections those with one;
            // arrays, numbers and strings at the top level belong to neither.
            return root.Properties().Where(p => p.Value is JObject && (((JObject)p.Value)["ID"] != null) == can);
        }

        private static JObject SendPart(JProperty section)
        {
            // A new JObject holds only the non-object properties, so ToObject sees the send fields
            // and not the nested receive items.
            return new JObject(((JObject)section.Value).Properties().Where(p => p.Value.Type != JTokenType.Object));
        }

        private static IEnumerable<JProperty> RecvPart(JProperty section)
        {
            return ((JObject)section.Value).Properties().Where(p => p.Value.Type == JTokenType.Object);
        }

        private static T ParseMethod<T>(T item, string method) where T : RecvParamSet
        {
            // A null Method becomes one empty part, giving an empty MethodName and leaving every
            // numeric field as it was. Example: "GetValue, 3, 2, -40, 0.1, true" trims to
            // GetValue, OffSetAddr 3, DataLen 2, OffSet -40, Ratio 0.1, BigEnd true; a malformed
            // number throws FormatException.
            string[] parts = (method ?? string.Empty).Split(',').Select(p => p.Trim()).ToArray();
            item.MethodName = parts[0];
            if (parts.Length > 1) item.OffSetAddr = ushort.Parse(parts[1]);
            if (parts.Length > 2) item.DataLen = ushort.Parse(parts[2]);
            if (parts.Length > 3) item.OffSet = short.Parse(parts[3]);
            // Invariant culture makes "0.1" read the same whatever the machine's locale.
            if (parts.Length > 4) item.Ratio = float.Parse(parts[4], CultureInfo.InvariantCulture);
            if (parts.Length > 5) item.BigEnd = bool.Parse(parts[5]);
            return item;
        }
    }
}
