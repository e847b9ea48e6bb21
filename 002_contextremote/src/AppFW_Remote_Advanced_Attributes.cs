/*
 * Declares three sealed marker attributes that may be applied only to methods; they carry no data,
 * so a method's role is signaled just by the attribute's presence.
 */
using System;

namespace Agilent.Infiniium.AppFW.Remote.Advanced
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class UtilityFactoryMethodAttribute : Attribute
    {
        public UtilityFactoryMethodAttribute()
        { }
    }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ActivatorMethodAttribute : Attribute
    {
        public ActivatorMethodAttribute()
        { }
    }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class EventSinkFactoryMethodAttribute : Attribute
    {
        public EventSinkFactoryMethodAttribute()
        { }
    }

}
