using System;
using System.ComponentModel;

using Zennelia.Collections;

namespace Zennelia.Interfaces
{
	/// <summary>
	/// Change events go out in Before/After pairs around each operation. Clearing and Updating
	/// carry no item, so they use plain EventHandler.
	/// </summary>
	interface IEventContainer<TData>
	{
		[Description("Bevor TData geändert wird")]
		event ListEvent<TData> Changing;

		[Description("Nachdem TData geändert wurde")]
		event ListEvent<TData> Changed;

		[Description("Bevor alle Einträge gelöscht werden")]
		event EventHandler Clearing;

		[Description("Nachdem alle Einträge gelöscht wurden")]
		event EventHandler Cleared;

		[Description("Bevor TData eingefügt wird")]
		event ListEvent<TData> Inserting;

		[Description("Wenn TData eingefügt ist")]
		event ListEvent<TData> Inserted;

		[Description("Bevor ein Element gelöscht wird")]
		event ListEvent<TData> Removing;

		[Description("Nachdem ein Element gelöscht wurde")]
		event ListEvent<TData> Removed;

		/// <summary>
		/// While an update is running, per-item events are suppressed, as the description states.
		/// Subscribers should refresh on Updated.
		/// </summary>
		[Description("Bevor Liste verändert wird (events werden unterdrückt)")]
		event EventHandler Updating;

		[Description("Nachdem die Liste verändert wurde")]
		event EventHandler Updated;

		/// <summary>
		/// IsInit tells whether Initialize has run, and IsUpdate tells whether an update opened by
		/// BeginUpdate is still open.
		/// </summary>
		bool IsInit { get; }
		bool IsUpdate { get; }
		bool Modified { get; set; }		

		/// <summary>
		/// BeginUpdate and EndUpdate must be paired, otherwise events stay suppressed.
		/// </summary>
		void BeginUpdate();
		void EndUpdate();
				
		/// <summary>
		/// aufruf am ende der implementation eines Init Methode
		/// erst wird OnUpdating(Neu) gefeuert um alle Kontrollen zu aktualisieren (im befüllen methode) und danach werden dem 
		/// Manager alle interessenten gemeldet
		/// </summary>
		void Initialize();
	}
}
