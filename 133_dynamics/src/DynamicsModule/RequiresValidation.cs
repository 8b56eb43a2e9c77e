/*
 * A contract for objects that announce, through an event, that validation should run again.
 */
using System;

namespace DynamicsModule
{
    public interface RequiresValidation
    {
        event EventHandler ValidationRequired;
    }
}
