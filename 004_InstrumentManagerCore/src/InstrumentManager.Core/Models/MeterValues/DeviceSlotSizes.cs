/*
 * Device value sizes in two-byte slots, each derived from its CLR type's byte size: float and int
 * take two slots, short takes one.
 */
namespace InstrumentManager.Core.Models.MeterValues
{
    public static class DeviceSlotSizes
    {
        public const byte Float32 = sizeof(float) / 2;
        public const byte Int16 = sizeof(short) / 2;
        public const byte Int32 = sizeof(int) / 2;
        public const byte Float2F = Int16; 
        public const byte UInt16 = Int16;
        public static byte UInt32 = Int32;
    }
}
