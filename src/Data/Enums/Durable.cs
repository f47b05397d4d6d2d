/*
 * Defines two delivery durability modes, Active and Buffer, with fixed numeric values.
 */
using System;

namespace Dallanix.Data.Enums
{
    public enum Durable
    {
        Active = 0,
        Buffer = 1
    }
}
