/*
 * Describes one step of an action list with its data, type, flags and outcome, and stores a whole
 * list as XML and reads it back. Save and Load use the same XmlSerializer for List<InstallAction>,
 * so a file written by Save can be read by Load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace SelroVo.Models
{
    /// <summary>
    /// Ein Schritt einer Aktionsliste (Installationsmonitor, Admin-Programm "-actionlist").
    /// Data trägt die Angaben des Schritts, bei ActionType.SetHklm "Schlüssel%Wertname%Wert".
    /// </summary>
    [Serializable]
    public class InstallAction
    {
        public string Data { get; set; }

        public ActionType Type { get; set; }

        public bool Enabled { get; set; }

        public bool Visible { get; set; }

        public ActionResult Result { get; set; }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor. Here Enabled and Visible stay false
        /// and Result stays None.
        /// </summary>
        public InstallAction()
        {
        }

        public InstallAction(string data, ActionType type, bool enabled, bool visible)
        {
            Data = data;
            Type = type;
            Enabled = enabled;
            Visible = visible;
            Result = ActionResult.None;
        }

        /// <summary>
        /// StreamWriter creates or overwrites fileName. Serialization errors are not caught and
        /// reach the caller.
        /// </summary>
        public static void Save(List<InstallAction> actions, string fileName)
        {
            var serializer = new XmlSerializer(typeof(List<InstallAction>));
            using (var writer = new StreamWriter(fileName))
            {
                serializer.Serialize(writer, actions);
            }
        }

        /// <summary>
        /// A missing file, or XML that does not match the list type, throws here. Nothing is
        /// caught.
        /// </summary>
        public static List<InstallAction> Load(string fileName)
        {
            var serializer = new XmlSerializer(typeof(List<InstallAction>));
            using (var reader = new StreamReader(fileName))
            {
                return (List<InstallAction>)serializer.Deserialize(reader);
            }
        }
    }

    public enum ActionResult
    {
        None = 0,
        Ok = 1,
        Failed = 2,
        Canceled = 3
    }

    public class Project
    {
        public string Gid { get; set; }

        public string Name { get; set; }
    }
}
