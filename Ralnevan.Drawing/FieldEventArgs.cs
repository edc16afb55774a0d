/*
 * Event arguments that carry the affected field, in a plain and a cancelable form; the field is
 * fixed at construction.
 */
using System;

namespace Ralnevan.Drawing
{
    public class FieldEventArgs : EventArgs
	{
        public IField Field
        { get; private set; }
        

        public FieldEventArgs(IField field)
		{
            this.Field = field;
        }
	}

    public class FieldCancelEventArgs : System.ComponentModel.CancelEventArgs
    {
        public IField Field

        { get; private set; }

        public FieldCancelEventArgs(IField field)
        {
            this.Field = field;
        }
    }
}
