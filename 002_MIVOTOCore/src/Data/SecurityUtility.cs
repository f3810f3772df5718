namespace MIVOTO.Core.Data
{
    public class SecurityUtility
    {
        public static ushort GenerateSecurityKey(ushort seed)
        {
            var temp = (ushort)(seed ^ 0x9753);
            var t1 = (ushort)((temp & 0xFF) << 8);
            var t2 = (ushort)((temp & 0xFF00) >> 8);
            return (ushort)(t1 | t2);
        }

        public static ushort GenerateSecurityKey2(ushort seed)
        {
            var temp = (ushort)(seed ^ 0x68AC);
            var t1 = (ushort)((temp & 0xFF) << 8);
            var t2 = (ushort)((temp & 0xFF00) >> 8);
            return (ushort)(t1 | t2);
        }
    }
}
