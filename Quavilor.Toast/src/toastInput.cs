/*
 * Describes the single input a toast may carry and, for selection inputs, the choices it offers.
 * ToastData writes the id, type and non-empty texts as attributes and adds Selections as child
 * elements only when the type is Selection.
 */
using System;
using System.Collections.Generic;

namespace Quavilor.Toast
{
    public class ToastInput
    {
        public string Id { get; set; }
        public InputTypeOption Type { get; set; }
        public string Title { get; set; }
        public string PlaceHolderContent { get; set; }
        public string DefaultInput { get; set; }
        public List<ToastInputSelection> Selections { get; set; }
        public ToastInput()
        {
            // Starts with an empty list so selections can be added directly.
            Selections = new List<ToastInputSelection>();
        }
    }

    public class ToastInputSelection
    {
        public string Id { get; set; }
        public string Content { get; set; }
    }

    #region Enum

    public enum InputTypeOption
    {
        Text,

        Selection
    }

    #endregion
}
