/*
 * Event payload that carries one text message, set at construction and settable afterwards.
 */
using System;

namespace CPAMLib
{
    public class ScrapeEventArgs: EventArgs
    {
        public string Message { get; set; }

        public ScrapeEventArgs(string message)
        {
            Message = message;
        }
    }


}
