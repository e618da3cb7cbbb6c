/*
 * Settings read by ProductService, where CategoryList names the product groups to accept.
 */
using System.Collections.Generic;

namespace Plugin.App.Models
{
    public class PluginConfiguration
    {
        public List<string> CategoryList { get; set; }
        public bool IsDebug { get; set; }
    }
}
