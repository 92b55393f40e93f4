// Stand-in for Calrevel.Vallara.Net: the roles a Vallara node can accept and hold.
using System;

namespace Calrevel.Vallara.Common
{
    [Flags]
    public enum RoleType
    {
        None = 0,
        Controller = 1
    }
}
