/*
 * Combinable bit flags for a file stream; each value is a distinct power of two.
 */
using System;

namespace Dornebex.Noah.Lib.Tools.Ntfs
{
    [Flags]
    public enum FileStreamAttributes
    {
        None = 0,
        ModifiedWhenRead = 1,
        ContainsSecurity = 2,
        ContainsProperties = 4,
        Sparse = 8
    }
}
