/*
 * Works out how many measurement paths a flowcell type has and turns path values into zero-based
 * indexes, so that ContainsPath can test whether a path belongs to a device. Raw values 10 to 13
 * form a separate range, which IsLpm detects and ToPathCount reduces modulo 10 before its lookup.
 * Uim2 is a special case in ContainsPath.
 */
namespace InstrumentManager.Core.Contracts.Meters
{
    public static class DevicePathExtensions
    {
        public static bool IsLpm(this FlowcellType type)
        {
            var value = (ushort) type;
            return 10 <= value && value <= 13;
        }

        public static int ToPathCount(this FlowcellType type)
        {
            var p = (ushort)type;
            if (p >= 10 && p <= 13)
            {
                // A raw value such as 12 becomes 2 and then goes through the same switch as any
                // other type.
                type = (FlowcellType)(ushort)(p % 10);
            }

            switch (type)
            {
                case FlowcellType.Uim1:
                    return 1;
                case FlowcellType.Uim2:
                    return 2;
                case FlowcellType.Uim3:
                    return 3;
                case FlowcellType.Uim4:
                    return 4;
                default:
                    // Types that are not listed use their own numeric value as the path count.
                    return (ushort)type;
            }
        }

        public static bool ContainsPath(this FlowcellType type, PathType path)
        {
            if (type == FlowcellType.Uim2)
            {
                // for static meter, we are told that 0 or path3 is the only value we provide 
                // in markers
                return path == 0 || path == PathType.Path3;
            }

            // A path belongs to the device when its index is below the count, so a count of 3
            // admits indexes 0, 1 and 2.
            return ToPathCount(type) > ToIndex(path);
        }

        public static int ToIndex(this PathType type)
        {
            switch (type)
            {
                case PathType.Path1:
                    return 0;
                case PathType.Path2:
                    return 1;
                case PathType.Path3:
                    return 2;
                case PathType.Path4:
                    return 3;
                default:
                    // Paths that are not listed use their own numeric value as the index.
                    return (ushort)type;
            }
        }

        public static PathType ConvertIndexToPathType(int index)
        {
            // Casts the integer through ushort straight to PathType and does not invert the
            // ToIndex switch, so the result matches ToIndex only where the enum values equal those
            // indexes.
            return (PathType)((ushort)index);
        }
    }
}
