/*
 * Describes an item that needs refreshing: its folder, item and parent keys, name, target type,
 * generic type name, the object itself, an action string and extra tags.
 */
using System;
using System.Collections.Generic;

namespace Lanmerel.Keep.Windows
{
    public class RefreshRequired
    {
        public string FolderKey { get; set; }
        public string ItemKey { get; set; }
        public string ParentKey { get; set; }
        public string CommonName { get; set; }
        public Type ForType { get; set; }
        public string GenericTypeName { get; set; }
        public object Object { get; set; }
        public string Action { get; set; }
        /// <summary>
        /// Null until assigned, because no empty list is created here.
        /// </summary>
        public List<object> Tags { get; set; }
    }
}
