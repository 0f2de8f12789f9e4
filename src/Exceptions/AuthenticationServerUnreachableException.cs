/*
 * Adds nothing to Exception; catch blocks tell it apart by type.
 */
using System;

namespace Branevan.Exceptions
{
    public class AuthenticationServerUnreachableException : Exception
    {
    }
}
