// Stand-in for the USB licence key's driver (a device, not rebuilt): it finds no key.
namespace Keylok
{
    public static class KeylokDriver
    {
        // True with the key's licence numbers when a key is plugged in.
        public static bool ReadKey(out int majNum, out int minNum, out int serialNum)
        {
            majNum = minNum = serialNum = 0;
            return false;
        }
    }
}
