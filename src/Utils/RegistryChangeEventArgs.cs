/*
 * Adds no data to EventArgs; its type alone marks the event.
 */
using System;

namespace Branevan.Utils
{
    public class RegistryChangeEventArgs : EventArgs
    {
    }
}
