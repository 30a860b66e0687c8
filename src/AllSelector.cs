/*
 * A selector that accepts every object, because Match returns true whatever it is given.
 */
using System;
using Org.BouncyCastle.Security.Certificates;
using Org.BouncyCastle.Utilities.Collections;

namespace lib.rssp.exsig;

public class AllSelector : ISelector<object>, ICloneable
{
    public object Clone()
    {
        return null;
    }

    public bool Match(object obj)
    {
        return true;
    }
}
