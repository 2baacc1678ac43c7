/*
 * Declares the static class XamlDictionary, which has no members.
 */
using System.Windows;
using System.Windows.Markup;

namespace ShowMeTheXAML
{
    public static class XamlDictionary
    {
    }
}
