// The scheduling extensions are called, in some scripts, through the name of another version.
global using SchedulerBehaviourExtensions = SchedulingExtensions;
