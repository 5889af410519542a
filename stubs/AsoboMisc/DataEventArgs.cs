// Replacement for AsoboMisc.DataEventArgs<T> (internal library): event arguments carrying one value.
using System;

namespace AsoboMisc
{
    public class DataEventArgs<T> : EventArgs
    {
        public DataEventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; }
    }
}
