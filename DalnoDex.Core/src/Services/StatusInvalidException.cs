/*
 * Exception type that adds no message, data or members of its own beyond Exception.
 */
using System;

namespace DalnoDex.Core.Services
{
    public class StatusInvalidException : Exception
    {

        public StatusInvalidException() : base()
        {
        }
    }
}
