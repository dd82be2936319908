/*
 * Event data that carries the content of one text frame as a string.
 */
using System;

namespace PelnorenLib
{
    internal class TextFrameEventArgs : EventArgs
    {
        public string Text { get; private set; }

        public TextFrameEventArgs(string text)
        {
            Text = text;
        }
    }
}
