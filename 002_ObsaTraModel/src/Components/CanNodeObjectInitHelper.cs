/*
 * Supplies metadata for CAN node objects: a table maps known object indexes to a descriptive text
 * and a length, and two factory methods turn an index and a can node into CanNodeObject entries.
 * CrtCanNodeObject builds one entry whose length and comment come from the table, with an unset
 * value of -1 and empty limits. CrtCanNodeObjects builds the selectable options for the two
 * cleaning-function indexes. The helper holds no state beyond the table, which each instance
 * builds for itself.
 */
using ObsaTra.Model.Data;
using System.Collections.Generic;

namespace ObsaTra.Model.Components;

internal class CanNodeObjectInitHelper
{
	/// <summary>
	/// Texts name each parameter, several with their unit such as tenths of a second, minutes or
	/// impulses. Length is 2 for the pressure switching threshold, the drain/flush impulse and
	/// interval entries and tank filling impulses, and 1 for all others. Indexes missing here fall
	/// back in CrtCanNodeObject to length 1 and the comment "missing Dictionary".
	/// </summary>
	private readonly Dictionary<ObjectIndexEnum, CanObjectComment> CanObjectComments = new ()
	{
		   { ObjectIndexEnum.AUTOMATIC_REVERSE,  new(){ Text= "automatischen Pumpen-Rückwärtslauf", Length = 1}},
		   { ObjectIndexEnum.CAN_SENSOR_PRESSURE,  new(){ Text= "Drucksensor", Length = 1}},
		   { ObjectIndexEnum.NUMBER_OF_FEED_LINES,  new(){ Text= "Anzahl Einspeiseleitungen (Fässer aktiv)", Length = 1}},
		   { ObjectIndexEnum.MAX_PERMISSIBLE_BARRELS_ACTIVE,  new(){ Text= "Max. zulässige Anzahl Fässer aktiv", Length = 1}},
		   { ObjectIndexEnum.PRESSURE_SWITCHING_THRESHOLD,  new(){ Text= "Schaltschwelle Drucksensor (mVolt / mbar)", Length = 2}},
		   { ObjectIndexEnum.MAX_WAITING_PRESSURE_BUILD_UP,  new(){ Text= "Max. Wartezeit Druckaufbau (1/10sec)", Length = 1}},
		   { ObjectIndexEnum.WAITING_TIME_CHANGEOVER,  new(){ Text= "Wartezeit Umschaltung nach Leermeldung(1/10sec)", Length = 1}},
		   { ObjectIndexEnum.MAX_PERMISSIBLE_VENTING_ATTEMPTS,  new(){ Text= "Max. zulässige Anzahl Entlüftungsversuche", Length = 1}},
		   { ObjectIndexEnum.MAX_PERMISSIBLE_VENTING_TIME,  new(){ Text= "Max. zulässige Entlüftungszeit (1/10 sec)", Length = 1}},
		   { ObjectIndexEnum.PAUSE_VENTING_ATTEMPT,  new(){ Text= "Pause Entlüftungsversuch (1/10 sec)", Length = 1}},
		   { ObjectIndexEnum.DECREASE_USED_VENTING_TIME,  new(){ Text= "Abbau verbrauchter Entlüftungszeit (s/Std)", Length = 1}},
		   { ObjectIndexEnum.NUMBER_AUTOMATIC_POST_DEAERATION_ATTEMPTS,  new(){ Text= "Anzahl automatischer Nachentlüftungen", Length = 1}},
		   { ObjectIndexEnum.POST_VENTING_TIME,  new(){ Text= "Nachentlüftungszeit (1/10 sec)", Length = 1}},
		   { ObjectIndexEnum.PAUSE_POST_DEAERATION,  new(){ Text= "Pause Nachentlüftungen (1/10 sec)", Length = 1}},
		   { ObjectIndexEnum.DURATION_WATER_FLUSHING,  new(){ Text= "Zeitdauer der Wasserspülung (sec)", Length = 1}},
		   { ObjectIndexEnum.WAITING_TIME_UNTIL_WATER_FLUSH,  new(){ Text= "Wartezeit bis zur Wasserspülung (sec) (0 sec = sofort gleichzeitiger Start)", Length = 1}},
		   { ObjectIndexEnum.SAFETY_TIME_WATER,  new(){ Text= "Sicherheitszeit Wasser (Minuten)", Length = 1}},
		   { ObjectIndexEnum.SAFETY_TIME_SODA,  new(){ Text= "Sicherheitszeit Soda (Minuten)", Length = 1}},
		   { ObjectIndexEnum.SAFETY_TIME_CAUSTIC_BASE,  new(){ Text= "Sicherheitszeit Lauge (Minuten)", Length = 1}},
		   { ObjectIndexEnum.SAFETY_TIME_CO2_PRESSURE_SURGE,  new(){ Text= "Sicherheitszeit CO2-Druckstoß (Minuten)", Length = 1}},
		   { ObjectIndexEnum.ACTIVE_TIME_CO2_PRESSURE_SURGE,  new(){ Text= "Aktivzeit CO2-Druckstoß (1/10 sec)", Length = 1}},
		   { ObjectIndexEnum.PAUSE_TIME_CO2_PRESSURE_SURGE,  new(){ Text= "Pausenzeit CO2-Druckstoß (1/10 sec)", Length = 1}},
		   { ObjectIndexEnum.ACTIVE_TIME_DRAIN_WATER_FLUSH,  new(){ Text= "Aktivzeit Ablauf-/Wasserspülung (sec)", Length = 1}},
		   { ObjectIndexEnum.IMPULSE_DRAIN_WATER_FLUSH,  new(){ Text= "Impulse Ablauf-/Wasserspülung (Imp.)", Length = 2}},
		   { ObjectIndexEnum.INTERVAL_DRAIN_WATER_FLUSH,  new(){ Text= "Intervall Ablauf-/Wasserspülung (Minuten)", Length = 2}},
		   { ObjectIndexEnum.IMPULSE_FILLING_TANK,  new(){ Text= "Impulse Behälter füllen (Imp.)", Length = 2}},
		   { ObjectIndexEnum.FUNCTION_CO2_PRESSURE_SHOCK_CLEANING,  new(){ Text= "Funktion CO2-Druckstoßreinigung", Length = 1}},
		   { ObjectIndexEnum.FUNCTION_LYE_CLEANING,  new(){ Text= "Funktion Laugenreinigung", Length = 1}},
	};

	public CanNodeObjectInitHelper() { }

	/// <summary>
	/// Only FUNCTION_CO2_PRESSURE_SHOCK_CLEANING and FUNCTION_LYE_CLEANING produce entries, three
	/// each, numbered 0, 1 and 2 in the fifth argument with 1 in the sixth; entry 0 is the DIP
	/// system default. Any other index returns an empty list.
	/// </summary>
	internal List<CanNodeObject> CrtCanNodeObjects(CanNode canNode, ObjectIndexEnum ObjectIndex, int subIndex)
	{
		List<CanNodeObject> list = new ();
		if (ObjectIndex.Equals(ObjectIndexEnum.FUNCTION_CO2_PRESSURE_SHOCK_CLEANING))
		{
			list.Add(new CanNodeObject(canNode.ModuleNr, canNode.Id, ObjectIndex, subIndex, 0, 1, "Systemvorgabe (DIP)"));
			list.Add(new CanNodeObject(canNode.ModuleNr, canNode.Id, ObjectIndex, subIndex, 1, 1, "mit Wasser"));
			list.Add(new CanNodeObject(canNode.ModuleNr, canNode.Id, ObjectIndex, subIndex, 2, 1, "mit Soda"));
		}
		if (ObjectIndex.Equals(ObjectIndexEnum.FUNCTION_LYE_CLEANING))
		{
			list.Add(new CanNodeObject(canNode.ModuleNr, canNode.Id, ObjectIndex, subIndex, 0, 1, "Systemvorgabe (DIP)"));
			list.Add(new CanNodeObject(canNode.ModuleNr, canNode.Id, ObjectIndex, subIndex, 1, 1, "Option 1"));
			list.Add(new CanNodeObject(canNode.ModuleNr, canNode.Id, ObjectIndex, subIndex, 2, 1, "Option 2"));
		}
		return list;
	}

	/// <summary>
	/// Example: PRESSURE_SWITCHING_THRESHOLD gives Length 2 and its threshold text, while an index
	/// absent from the table gives Length 1 and "missing Dictionary". The enum is stored as its int
	/// value, and Value starts at -1 with empty MinValue and MaxValue.
	/// </summary>
	internal CanNodeObject CrtCanNodeObject(ObjectIndexEnum objectIndex, CanNode canNode, int subIndex) => new (canNode.ModuleNr)
	{
		CanNodeId = canNode.Id,
		ObjectIndex = (int)objectIndex,
		SubIndex = subIndex,
		Length = CanObjectComments.ContainsKey(objectIndex) ? CanObjectComments[objectIndex].Length : 1,
		Value = -1,
		Comment = CanObjectComments.ContainsKey(objectIndex) ? CanObjectComments[objectIndex].Text : "missing Dictionary",
		MinValue = "",
		MaxValue = "",
	};

	/// <summary>
	/// Table entry: the comment text and the Length copied into a CanNodeObject.
	/// </summary>
	private class CanObjectComment
	{
		public CanObjectComment() { }

		public string Text { get; set; }
		public int Length { get; set; }
	}
}
