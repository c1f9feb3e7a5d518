/*
 * Re-enables a component on copies of a GameObject. Register attaches a source tracker that holds
 * the component, while a tracker built any other way, as on a copy, is filed as active. The
 * Game.Update prefix activates each active tracker's object, whose Awake enables the held
 * component and destroys the tracker. Shutdown destroys both kinds.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Zen;
using UnityEngine;

namespace SyleMex.Compatibility
{
    [HarmonyPatch]
    public class ActivateOnCopy : MonoBehaviour
    {
        private static readonly List<ActivateOnCopy> SourceTrackers = [];
        private static readonly List<ActivateOnCopy> ActiveTrackers = [];

        [SerializeField] private MonoBehaviour refComponent;
        private readonly bool _isSource;
        /// <summary>
        /// Read by the constructor to tell a Register-made tracker from others; true only around
        /// the AddComponent call.
        /// </summary>
        private static bool _isRegistering = false;

        private ActivateOnCopy()
        {
            // Unity serializes refComponent but not this readonly field, so a copied tracker sees
            // the flag false and is filed as active.
            this._isSource = _isRegistering;
            if (_isSource)
                SourceTrackers.Add(this);
            else
                ActiveTrackers.Add(this);
        }

        internal static void Register(MonoBehaviour component)
        {
            Logging<Plugin>.Info("Add ActivateOnCopy");
            Logging<Plugin>.Info($"Adding to component: {component.name}");
            _isRegistering = true;
            component.gameObject.AddComponent<ActivateOnCopy>().refComponent = component;
            _isRegistering = false;
        }

        internal static void Shutdown()
        {
            foreach (var tracker in ActiveTrackers.Union(SourceTrackers))
                Destroy(tracker);
            ActiveTrackers.Clear();
            SourceTrackers.Clear();
        }

        public void Awake()
        {
            if (_isSource)
                return;
            Logging<Plugin>.Info($"Awakening {name}");
            refComponent.enabled = true;
            Destroy(this);
        }

        public void OnDestroy()
        {
            Logging<Plugin>.Info($"Removing from {name}");
            if (_isSource)
                SourceTrackers.Remove(this);
            else
                ActiveTrackers.Remove(this);
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(Game), nameof(Game.Update))]
        private static void Game_Update()
        {
            foreach (var tracker in ActiveTrackers)
            {
                tracker.gameObject.SetActive(true);
            }
        }
    }

}
