/*
 * Entry point of the BepInEx plugin. Awake binds the config, makes HoeContent.Create run once
 * vanilla prefabs are available, registers the reset and undo console commands and applies every
 * Harmony patch in the assembly. Update hands each frame to HoeInput, and OnDestroy removes the
 * patches under the same id.
 */
using System;
using BepInEx;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace SolraRo
{
    [BepInPlugin(Guid, ModName, Version)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "com.galvolio.ultimatehoe";
        public const string ModName = "VelraRen";
        public const string Version = "1.3.3";

        internal static Plugin Instance;

        private Harmony _harmony;

        private void Awake()
        {
            Instance = this;

            HoeConfig.Bind(Config);
            PrefabManager.OnVanillaPrefabsAvailable += HoeContent.Create;
            CommandManager.Instance.AddConsoleCommand(new ResetTerrainCommand());
            CommandManager.Instance.AddConsoleCommand(new UndoTerrainCommand());

            _harmony = new Harmony(Guid);
            _harmony.PatchAll(typeof(Plugin).Assembly);
        }

        private void Update()
        {
            HoeInput.Update();
        }

        private void OnDestroy()
        {
            _harmony?.UnpatchAll(Guid);
        }
    }
}
