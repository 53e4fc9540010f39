/*
 * Wraps Steamworks calls that need batching or one-shot handling. UGC detail queries and playtime
 * tracking copy file ids into one shared static buffer before each Steam call. Gamepad text input
 * dismissal goes to a single pending handler that fires once. Also parses SteamID3 strings into
 * CSteamID values.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

public static class SteamUtility {
    private const int m_maxPlaytimeCount = 100;
    
    /// <summary>
    /// Registered lazily on first use and kept in a static field for the rest of the process.
    /// </summary>
    private static Callback<GamepadTextInputDismissed_t> m_gamepadTextInputCallback;
    private static Callback<GamepadTextInputDismissed_t>.DispatchDelegate m_handler;

#nullable enable
    public static void SetNextGamepadTextInputHandler( Callback<GamepadTextInputDismissed_t>.DispatchDelegate handler ) {
        if ( m_gamepadTextInputCallback == null ) {
            m_gamepadTextInputCallback = new Callback<GamepadTextInputDismissed_t>( OnGamepadTextInput, false );
        }
        
        m_handler = handler;
    }
#nullable disable

    private static void OnGamepadTextInput( GamepadTextInputDismissed_t param ) {
        Callback<GamepadTextInputDismissed_t>.DispatchDelegate handler = m_handler;
        // Cleared before invoking so the handler runs at most once and can itself set the next
        // handler.
        m_handler = null;
        handler?.Invoke(param);
    }
    
    /// <summary>
    /// Shared by every batching method here; its length covers both a full UGC results page and a
    /// playtime batch of 100.
    /// </summary>
    private static PublishedFileId_t[] m_tmpFileIds = new PublishedFileId_t[Math.Max( (int)Constants.kNumUGCResultsPerPage, m_maxPlaytimeCount )];
    
    public static UGCQueryHandle_t CreateQueryUGCDetailsRequest( PublishedFileId_t[] publishedFileIDs, int offset, int count ) {
        // Ids beyond one UGC results page are not queried, so covering more needs further calls
        // with a larger offset.
        count = Math.Min( count, (int)Constants.kNumUGCResultsPerPage );
            
        Array.Copy( publishedFileIDs, offset, m_tmpFileIds, 0, count );
        return SteamUGC.CreateQueryUGCDetailsRequest( m_tmpFileIds, (uint)count );
    }

    public static UGCQueryHandle_t CreateQueryUGCDetailsRequest<TEnumerator>( TEnumerator enumerator )
        where TEnumerator : IEnumerator<PublishedFileId_t> {
        int count = 0;

        // The count test comes first, so a full page stops before MoveNext and no id is consumed
        // without being queried.
        for ( ; count < (int)Constants.kNumUGCResultsPerPage && enumerator.MoveNext(); count++ ) {
            m_tmpFileIds[count] = enumerator.Current;
        }

        return SteamUGC.CreateQueryUGCDetailsRequest( m_tmpFileIds, (uint)count );
    }

    private static readonly char[] m_steamId3Split = new char[] { '[', ']', ' ', ':' };
    
    public static bool TryParseSteamID3( string steamId3, out CSteamID id ) {
        // Example: "[U:1:22]" splits on brackets, spaces and colons, dropping empty entries, into
        // U, 1 and 22, giving account type Individual, universe 1 and account id 22; parts after
        // the third are ignored.
        string[] split = steamId3.Split( m_steamId3Split, StringSplitOptions.RemoveEmptyEntries );

        if ( split.Length >= 3 && TryParseAccountLetter( split[0], out EAccountType accountType ) && uint.TryParse( split[1], out uint universe ) && uint.TryParse( split[2], out uint accountId ) ) {
            id = new CSteamID( new AccountID_t(accountId), (EUniverse)universe, accountType );
            return true;
        }

        id = default;
        return false;
    }

    /// <summary>
    /// Letters are case sensitive; a string that is not one character long, or an unlisted letter,
    /// returns false with Invalid.
    /// </summary>
    public static bool TryParseAccountLetter( string accountLetter, out EAccountType accountType ) {
        if ( accountLetter.Length == 1 ) {
            switch ( accountLetter[0] ) {
                case 'I':
                    accountType = EAccountType.k_EAccountTypeInvalid;
                    return true;
                case 'U':
                    accountType = EAccountType.k_EAccountTypeIndividual;
                    return true;
                case 'M':
                    accountType = EAccountType.k_EAccountTypeMultiseat;
                    return true;
                case 'G':
                    accountType = EAccountType.k_EAccountTypeGameServer;
                    return true;
                case 'A':
                    accountType = EAccountType.k_EAccountTypeAnonGameServer;
                    return true;
                case 'P':
                    accountType = EAccountType.k_EAccountTypePending;
                    return true;
                case 'C':
                    accountType = EAccountType.k_EAccountTypeContentServer;
                    return true;
                case 'g':
                    accountType = EAccountType.k_EAccountTypeClan;
                    return true;
                // T, L and c all map to the chat account type.
                case 'T':
                    accountType = EAccountType.k_EAccountTypeChat;
                    return true;
                case 'L':
                    accountType = EAccountType.k_EAccountTypeChat;
                    return true;
                case 'c':
                    accountType = EAccountType.k_EAccountTypeChat;
                    return true;
                case 'a':
                    accountType = EAccountType.k_EAccountTypeAnonUser;
                    return true;
            }
        }

        accountType = EAccountType.k_EAccountTypeInvalid;
        return false;
    }
    
    /// <summary>
    /// Sends ids in batches of at most 100; with count 250 at offset 0 it sends ids 0-99, 100-199
    /// and 200-249. A count of zero or less sends nothing.
    /// </summary>
    public static void StartPlaytimeTracking( ListReader<PublishedFileId_t> list, int offset, int count ) {
        while ( count > 0 ) {
            int copyCount = Math.Min( count, m_maxPlaytimeCount );
            list.CopyTo( offset, m_tmpFileIds, 0, copyCount );
            SteamUGC.StartPlaytimeTracking( m_tmpFileIds, (uint)copyCount );

            offset += copyCount;
            count -= copyCount;
        }
    }
    
    public static void StopPlaytimeTracking( ListReader<PublishedFileId_t> list, int offset, int count ) {
        while ( count > 0 ) {
            int copyCount = Math.Min( count, m_maxPlaytimeCount );
            list.CopyTo( offset, m_tmpFileIds, 0, copyCount );
            SteamUGC.StopPlaytimeTracking( m_tmpFileIds, (uint)copyCount );

            offset += copyCount;
            count -= copyCount;
        }
    }
}
