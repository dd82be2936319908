/*
 * Marker attribute; its constructor discards the reason argument.
 */
using System;

namespace Seldanor.View.GUI.Utilities
{
    public class NeedsRefactoringAttribute : Attribute
    {
        public NeedsRefactoringAttribute(string reason)
        {

        }
    }
}
