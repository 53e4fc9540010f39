/*
 * At load, subscribes a missing-components log to main menu load or to the end of data loading,
 * each only when its command line flag is present; Log does the same check for any given flag on
 * demand.
 */
using UnityEngine;

public static class MissingComponentLogger {
    [RuntimeInitializeOnLoadMethod( RuntimeInitializeLoadType.AfterAssembliesLoaded )]
    private static void Init() {
        if ( CommandLineArguments.Arguments.Contains( "-log-missing-components-menu" ) ) {
            GameSceneHelper.OnMainMenuLoaded += scene => {
                UnityObjectExtensions.LogMissingComponents();
            };
        }

        if ( CommandLineArguments.Arguments.Contains( "-log-missing-components" ) ) {
            GameDataLoader.DataLoadingFinished += () => {
                UnityObjectExtensions.LogMissingComponents();
            };
        }
    }
    
    public static void Log( string requiredCommandLineArg ) {
        if ( CommandLineArguments.Arguments.Contains( requiredCommandLineArg ) ) {
            UnityObjectExtensions.LogMissingComponents();
        }
    }
}
