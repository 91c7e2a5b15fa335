using System.Collections.Generic;

namespace Dornebex.Noah.Lib.RawPrinter
{
    /// <summary>
    /// Named values handed to a label template's Render.
    /// </summary>
    public class Data : Dictionary<string, object> { }
}
