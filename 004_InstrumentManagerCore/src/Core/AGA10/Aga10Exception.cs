using System;

namespace InstrumentManager.Core.AGA10
{
    public class Aga10Exception : Exception
    {
        public int ErrorCode { get; set; }

        public Aga10Exception(int err, string message) : base(message)
        {
            ErrorCode = err;
        }
    }
}
