/*
 * Builds the inverse of a dictionary by swapping each key and value; duplicate values make
 * ToDictionary throw ArgumentException.
 */
using System.Collections.Generic;
using System.Linq;

namespace  Ixvera.Dvcprx.Dmms.PrinterError
{
    public class Reverse
    {
        public static Dictionary<VALUETYPE, KEYTYPE> Lookup<KEYTYPE,VALUETYPE>(Dictionary<KEYTYPE,VALUETYPE> dict)
        {
            return dict.ToDictionary(g => g.Value, g => g.Key);
        }
    }
}
