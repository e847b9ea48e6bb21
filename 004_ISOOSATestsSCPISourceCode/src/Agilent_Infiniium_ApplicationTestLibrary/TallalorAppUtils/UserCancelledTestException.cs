/*
 * An exception for a cancelled test whose parameterless constructor writes its Message to the
 * console.
 */
using System;

namespace RalroTra.Utilities
{
    public class UserCancelledTestException : Exception
    {
        public UserCancelledTestException()
        {
            Console.WriteLine(Message);
        }
    }
}
