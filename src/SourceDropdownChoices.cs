/*
 * The dropdown list holds NoneToken for None, which the callbacks set by ConfigureNoneDisplay show
 * as a label, while BuildOptions turns the same list into value and label pairs with None as the
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UIElements;

namespace SynapseRack.UIToolkit
{
    // The choices of a source dropdown: None, the live names, and a saved name that is no longer live.
    public static class SourceDropdownChoices
    {
        public const string NoneToken = "\u0001__none__\u0001";

        public static List<string> Build(string selectedName, List<string> names)
        {
            var choices = new List<string> { NoneToken };
            choices.AddRange(names);
            // A saved name missing from the live list goes last so it still shows: selected "B"
            // with names [A] gives [None, A, B]; an empty selection adds nothing.
            if (!string.IsNullOrEmpty(selectedName) && !names.Contains(selectedName))
            {
                choices.Add(selectedName);
            }
            return choices;
        }

        public static void ConfigureNoneDisplay(DropdownField dropdown, string noneLabel, Func<string, string> format)
        {
            dropdown.formatSelectedValueCallback = value => Display(value, noneLabel, format);
            dropdown.formatListItemCallback = value => Display(value, noneLabel, format);
        }

        // The endpoint's choices as (value, label); None's value is "".
        public static List<(string value, string label)> BuildOptions(string selectedName, List<string> names, string noneLabel, Func<string, string> format)
        {
            return Build(selectedName, names)
                .Select(value => (value == NoneToken ? "" : value, Display(value, noneLabel, format)))
                .ToList();
        }

        static string Display(string value, string noneLabel, Func<string, string> format)
        {
            // format applies only to real names, never to the token.
            return value == NoneToken ? noneLabel : format != null ? format(value) : value;
        }
    }
}
