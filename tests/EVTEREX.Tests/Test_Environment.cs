/*
 * Gives every test run its own data folder under the temp path, before any test code runs.
 * EVTEREX_DATA_DIR, HOME and XDG_CONFIG_HOME are all pointed into that folder, so preferences and
 * config never touch the real user's. Core_DB sets up and opens the core database once per
 * process. Test parallelization is switched off because these environment variables and the static
 * configuration are shared by the whole process.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using MideLor;
using MideLor.config;
using MideLor.db;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EVTEREX.Tests
{
    /// <summary>
    /// Every test run gets its own data folder: preferences, pictures and the DB live there.
    /// </summary>
    internal static class Test_Environment
    {
        public static string Data_Dir { get; private set; }

        /// <summary>
        /// Runs once when the assembly loads, ahead of every test.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            // A new GUID per run keeps two runs from sharing preferences or a DB.
            Data_Dir = Path.Combine(Path.GetTempPath(), "evterex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Data_Dir);
            Environment.SetEnvironmentVariable("EVTEREX_DATA_DIR", Data_Dir);
            Environment.SetEnvironmentVariable("HOME", Data_Dir);
            // CreateDirectory returns the DirectoryInfo, so the config subfolder is created and
            // its full path used in one step.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Data_Dir, "config")).FullName);
            CoreConfig.APP_Version = 1348;
        }

        private static bool core_DB_Ready;

        /// <summary>
        /// Opens the core tables (picture_list, notification_list, stat_sync) in a fresh DB.
        /// </summary>
        public static void Core_DB()
        {
            // The flag is set before Initialize, so a second call returns at once, even if the
            // first one threw.
            if (core_DB_Ready) return;
            core_DB_Ready = true;
            CoreConfig.Project_Assembly = typeof(CoreDB).Assembly;
            CoreDB.DB_Name = "core_test.db3";
            CoreDB.DB_Version_Now = 1;
            // Only picture_list is registered as an app table, and nothing is prefilled.
            CoreDB.App_Databases = new System.Collections.Generic.Dictionary<string, Type> { { "picture_list", typeof(table_picture_list) } };
            CoreDB.App_Databases_Prefilled = new System.Collections.Generic.List<string>();
            CoreDB.Initialize();
        }
    }
}
