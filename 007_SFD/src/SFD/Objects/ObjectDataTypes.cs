/*
 * Resolves a map object id to the ObjectData subclass built for it and creates that object. Create
 * first checks the conveyor belt ids, which build ObjectConveyorBelt with a belt type. Otherwise
 * GetType resolves the id through the explicit key table and then, failing that, by prefixing
 * "Object" to the id; both look names up in a lazily built reflection cache. Ids that name no
 * class are matched against weapon model ids. Every lookup ignores case, so "crate00" and
 * "CRATE00" resolve alike.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SFD.Objects;
using SFD.Weapons;

namespace SFD
{
    /// <summary>
    /// Which Object* class a map object id (tile key) is created as. Keys listed here name their class; otherwise a key
    /// that is a class name without its "Object" prefix (e.g. "ScriptTrigger" for ObjectScriptTrigger) names that class.
    /// Conveyor belt keys name the belt's type.
    /// </summary>
    internal static class ObjectDataTypes
    {
        /// <summary>
        /// These entries are checked before the "Object" + id rule, and many ids share one class;
        /// for example, every shell and magazine id maps to ObjectShell. A class name here resolves
        /// only if GetClasses found that type; otherwise GetType falls through to the prefix rule.
        /// </summary>
        private static readonly Dictionary<string, string> m_keyClasses = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "PLAYER", "ObjectPlayer" },
            { "CRATE00", "ObjectCrate" },
            { "CRATE01", "ObjectCrate" },
            { "TABLE00", "ObjectWooden" },
            { "TABLESMALL00", "ObjectWooden" },
            { "CHAIR00", "ObjectWooden" },
            { "BARREL00", "ObjectWooden" },
            { "BARRELEXPLOSIVE", "ObjectBarrelExplosive" },
            { "PROPANETANK", "ObjectExplosive" },
            { "GASCAN00", "ObjectExplosive" },
            { "GASLAMP00", "ObjectExplosive" },
            { "PAPERLANTERN00", "ObjectExplosive" },
            { "BARRELWRECK", "ObjectBarrelWreck" },
            { "GLASS00", "ObjectGlass" },
            { "STREETLAMP00", "ObjectLamp" },
            { "LEVER00", "ObjectButtonTrigger" },
            { "BUTTON00", "ObjectButtonTrigger" },
            { "PAPERSTACK00", "ObjectPaperStack" },
            { "SUPPLYCRATE00", "ObjectSupplyCrate" },
            { "WPNGRENADESTHROWN", "ObjectGrenadeThrown" },
            { "WPNMOLOTOVSTHROWN", "ObjectMolotovThrown" },
            { "WPNMINETHROWN", "ObjectMineThrown" },
            { "WPNSHURIKENTHROWN", "ObjectShurikenThrown" },
            { "WORLD", "ObjectWorld" },
            { "SHELLSMALL", "ObjectShell" },
            { "SHELLBIG", "ObjectShell" },
            { "SHELLSHOTGUN", "ObjectShell" },
            { "SHELLGLAUNCHER", "ObjectShell" },
            { "MAGSMALL", "ObjectShell" },
            { "MAGDRUM", "ObjectShell" },
            { "MAGSMG", "ObjectShell" },
            { "MAGASSAULTRIFLE", "ObjectShell" },
            { "WPNGRENADEPIN", "ObjectShell" },
        };

        /// <summary>
        /// Belt ids are handled in Create ahead of the class lookup because ObjectConveyorBelt
        /// takes the belt type as a second constructor argument.
        /// </summary>
        private static readonly Dictionary<string, ObjectConveyorBelt.ConveyorBeltType> m_conveyorBelts = new Dictionary<string, ObjectConveyorBelt.ConveyorBeltType>(StringComparer.OrdinalIgnoreCase)
        {
            { "CONVEYORBELTSTART", ObjectConveyorBelt.ConveyorBeltType.Start },
            { "CONVEYORBELTMID", ObjectConveyorBelt.ConveyorBeltType.Mid },
            { "CONVEYORBELTEND", ObjectConveyorBelt.ConveyorBeltType.End },
        };

        /// <summary>
        /// Cache from class name to type, filled on first use by GetClasses and null until then.
        /// </summary>
        private static Dictionary<string, Type> m_classes;

        private static Dictionary<string, Type> GetClasses()
        {
            // The scan runs only while the cache is null, and it covers only the executing
            // assembly.
            if (m_classes == null)
            {
                Dictionary<string, Type> classes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
                foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
                {
                    // A type qualifies only if Activator.CreateInstance(type, startParams) in
                    // Create can build it: a non-abstract ObjectData subclass whose name starts
                    // with "Object" and that has a constructor taking exactly one
                    // ObjectDataStartParams.
                    if (type.IsSubclassOf(typeof(ObjectData)) && !type.IsAbstract && type.Name.StartsWith("Object") && type.GetConstructor(new Type[] { typeof(ObjectDataStartParams) }) != null)
                    {
                        classes[type.Name] = type;
                    }
                }
                // The cache is assigned only after the dictionary is fully built.
                m_classes = classes;
            }
            return m_classes;
        }

        internal static Type GetType(string mapObjectID)
        {
            Dictionary<string, Type> classes = GetClasses();
            Type type;
            string className;
            // For example, "LEVER00" maps to "ObjectButtonTrigger", which is found in the cache.
            // "ScriptTrigger" is not in the table, so the prefix lookup below tries
            // "ObjectScriptTrigger".
            if (m_keyClasses.TryGetValue(mapObjectID, out className) && classes.TryGetValue(className, out type))
            {
                return type;
            }
            if (classes.TryGetValue("Object" + mapObjectID, out type))
            {
                return type;
            }
            // Null means neither rule names a constructible class; Create then tries the weapons.
            return null;
        }

        /// <summary>
        /// The weapon whose model (a weapon lying in the world, e.g. "WpnPistol") the key is, or null.
        /// </summary>
        private static WeaponItem GetWeaponItem(string mapObjectID)
        {
            // A null weapon database yields null; otherwise every weapon is scanned in order, and
            // the first case-insensitive model id match wins.
            if (WeaponDatabase.Weapons != null)
            {
                foreach (WeaponItem weapon in WeaponDatabase.Weapons)
                {
                    if (weapon != null && string.Equals(weapon.BaseProperties.ModelID, mapObjectID, StringComparison.OrdinalIgnoreCase))
                    {
                        return weapon;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Creates the object's class, or a weapon lying in the world, or null when the key names none (a plain ObjectData is then used).
        /// </summary>
        internal static ObjectData Create(ObjectDataStartParams startParams)
        {
            ObjectConveyorBelt.ConveyorBeltType conveyorBeltType;
            if (m_conveyorBelts.TryGetValue(startParams.MapObjectID, out conveyorBeltType))
            {
                return new ObjectConveyorBelt(startParams, conveyorBeltType);
            }
            Type type = GetType(startParams.MapObjectID);
            if (type == null)
            {
                WeaponItem weapon = GetWeaponItem(startParams.MapObjectID);
                // A weapon model id becomes an ObjectWeaponItem built from that weapon's id; any
                // other unknown id returns null.
                return weapon != null ? new ObjectWeaponItem(startParams, weapon.BaseProperties.WeaponID, "") : null;
            }
            try
            {
                return (ObjectData)Activator.CreateInstance(type, startParams);
            }
            catch (TargetInvocationException ex)
            {
                // Activator wraps exceptions thrown inside the constructor in
                // TargetInvocationException; rethrowing the inner one lets callers see the
                // constructor's own exception type.
                throw ex.InnerException;
            }
        }
    }
}
