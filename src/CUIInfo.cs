/*
 * Attribute for command methods that carries the label Cui.CreateCui shows on the toolbar button
 * and menu item instead of the method name.
 */
using System;

namespace Orbit
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    class CUIInfo : Attribute
    {
        public CUIInfo(string friendlyName)
        {
            this.friendlyName = friendlyName;
        }

        public string GetFriendlyName()
        {
            return this.friendlyName;
        }

        private string friendlyName;
    }
}
