/*
 * Exception type that carries only a message and adds no other behaviour.
 */
using System;

namespace calraTia.Exceptions
{
    class PdfRenderingException : Exception
    {
        public PdfRenderingException(string message) : base(message)
        {
        }
    }
}
