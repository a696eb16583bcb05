/*
 * Adds no data or behaviour; only its type distinguishes it.
 */
using System;

namespace solitaire
{
    class ExitException : ApplicationException
    {
        public ExitException()
        {
        }
    }
}
