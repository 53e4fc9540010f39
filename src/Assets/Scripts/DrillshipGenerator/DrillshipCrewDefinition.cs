// The drillship generator names the crew definition of a drillship so: one type under both names.
global using DrillshipCrewDefinition = CrewDefinition;
