using System.Collections.Generic;
using System.Linq;

namespace R1Sdk.Settings
{
    /// <summary>
    /// A choice among EnumData entries. Value is the entry whose number the device holds; setting
    /// it finds the entry by Key, so an EnumData holding only the Key is enough.
    /// </summary>
    public class EnumSetting : Setting
    {
        private readonly List<EnumData> enumData;

        internal EnumSetting(ushort id, string key, string name, List<EnumData> enumData)
        {
            Id = id;
            Key = key;
            Name = name;
            this.enumData = enumData;
        }

        public IEnumerable<EnumData> EnumData => enumData;

        public EnumData Value
        {
            get => enumData.FirstOrDefault(it => it.Number == Data);
            set => Data = enumData.First(it => it.Key == value.Key).Number;
        }
    }
}
