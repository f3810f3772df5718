using System.Collections.Generic;

namespace MIVOTO.Core.Data
{
    /// <summary>
    /// The variables of a linker map file by name. A name that the map does not hold gives null.
    /// </summary>
    public class MapFile
    {
        public MapFileVariables Variables { get; } = new MapFileVariables();
    }

    public class MapFileVariables : Dictionary<string, MapFileVariable>
    {
        public new MapFileVariable this[string name]
        {
            get => TryGetValue(name, out var variable) ? variable : null;
            set => base[name] = value;
        }
    }

    /// <summary>
    /// DataSize is in bytes; AddressOffset is the byte offset of the variable in its section.
    /// </summary>
    public class MapFileVariable
    {
        public uint Address { get; set; }
        public uint AddressOffset { get; set; }
        public uint DataSize { get; set; }
        public bool IsByteAddress { get; set; }
    }
}
