/*
 * Gives the app domain's base folder, where the tests look for the database file.
 */
using System;

namespace ProjectBase.Util
{
    public static class PathHelper
    {
        /// <summary>
        /// The program's folder.
        /// </summary>
        public static string StartupPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }
    }
}
