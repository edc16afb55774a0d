using System;

namespace Ralnevan.Package
{
    public static class FileType
    {
        /// <summary>
        /// Members take implicit values 0 through 11 in declaration order, so inserting or
        /// reordering them changes every later value.
        /// </summary>
        public enum FileTypes
        {
            Format,
            Table,
            Function,
            Profile,
            Image,
            Font,
            Other,
            LAN,
            WLAN,
            BOOT,
            LUAC,
            KERNEL
        }
    }


    /***********************************************************************/
    /* Type of compression.
     *      0x0000_0000    NO_COMP
     *      0x0000_0001    ZLIB
     ***********************************************************************/
    public enum enumCompType : uint
    {
        NO_COMP = 0,
        ZLIB    = 1,
    };
    /***********************************************************************/
    /* Type of the chip storage block .
     *      0x0000_0000,  Empty
     *      0x0000_0001,  BOOT_ENT
     *      0x0000_0002,  KERN_ENT
     *      0x0000_0003,  FILE_ENT
     *      0x0000_0004,  LUAC_ENT
     *      0x0000_0005,  LAN_ENT
     *      0x0000_0006,  WLAN_ENT
     *      0x8000_0000,  COMP_ENT_FLG
     ***********************************************************************/
    public enum enumEntryType : uint
    {
        Empty       = 0,
        BOOT_ENT    = 1,
        KERN_ENT    = 2,
        FILE_ENT    = 3,
        LUAC_ENT    = 4,
        LAN_ENT     = 5, 
        WLAN_ENT    = 6, 
        /// <summary>
        /// Top bit of the uint, kept clear of the entry values 1 to 6, so it can share one word
        /// with an entry type without colliding.
        /// </summary>
        COMP_ENT_FLG= 0x80000000
    };

    public struct flags
    {
        internal const uint BFS_CRYPT       = 0;
    }
}
