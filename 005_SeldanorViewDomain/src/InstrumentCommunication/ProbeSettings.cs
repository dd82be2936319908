/*
 * Pairs a probe key with a list of KeyAndName items, which the constructor starts empty.
 */
using System.Collections.Generic;

namespace Seldanor.View.Domain.InstrumentCommunication
{
    public class ProbeSettings
    {
        public ProbeSettings()
        {
            Items = new List<KeyAndName>();
        }

        public List<KeyAndName> Items { get; set; }

        public string ProbeKey { get; set; }
    }
}
