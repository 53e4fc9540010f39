/*
 * Parses help commands made of an optional one-character prefix and a page id, optionally followed
 * by '#' and a section id. The command is then sent either to server-side page enabling or to the
 * archive help view. RunCommandServer and OpenPage both parse through TryParseCommand, and the
 * server path also splits the page from the section. Raycast helpers find an IHelpProvider the
 * camera is looking at, and TryGetPageInfo reads a page's name and icon from the help screen UI.
 */
using System;
using Newtonsoft.Json;
using Rock;
using Rock.Lexer;
using Rock.Mathematics;
using Rock.Scripting;
using Rock.Serialization;
using Rock.Text;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Help
{
    public const char SectionSeparator = '#';
    public const char CmdOpenNew       = '?';
    public const char CmdOpenAlways    = '!';
    public const char CmdAddSilent     = '~';

    /// <summary>
    /// These are the prefixes TryParseCommand recognises; any other first character leaves the
    /// whole string as the page id.
    /// </summary>
    private static readonly char[] m_cmdPrefixes = { CmdOpenNew, CmdOpenAlways, CmdAddSilent };


    public static void RunCommandServer(string command)
    {
        // Returns without doing anything unless a network server is active.
        if (!NetworkServer.active)
            return;

        if (!TryParseCommand(command, out char cmdId, out StringSpan pageSectionId))
            return;

        SplitPageId(pageSectionId, out StringSpan pageId, out StringSpan sectionId);

        bool hasSection = !sectionId.IsEmpty;

        bool silent = cmdId == CmdAddSilent;

        // A '~' prefix or no prefix keeps Never, so only '!' and '?' can open the help view.
        EnabledHelpPages.OpenHelpMode openHelp = EnabledHelpPages.OpenHelpMode.Never;

        if (cmdId == CmdOpenAlways)
            openHelp = EnabledHelpPages.OpenHelpMode.Always;
        else if (cmdId == CmdOpenNew)
            openHelp = EnabledHelpPages.OpenHelpMode.NewPage;

        if (!hasSection)
            EnabledHelpPages.Instance.AddPageServer(pageSectionId, silent, openHelp);
        else
        {
            // With a section, the parent page is added first without opening, e.g.
            // "!Crafting#Tools" adds "Crafting" with Never, then "Crafting#Tools" with Always.
            EnabledHelpPages.Instance.AddPageServer(pageId, silent,                                   EnabledHelpPages.OpenHelpMode.Never);
            EnabledHelpPages.Instance.AddPageServer(pageSectionId, silent, openHelp);
        }
    }

    /// <summary>
    /// <para>Opens help pages based on command or page id</para>
    /// </summary>
    /// <param name="commandOrPageId">A command or pageSectionId</param>
    public static void OpenPage(string commandOrPageId)
    {
        if (!TryParseCommand(commandOrPageId, out char cmdId, out StringSpan pageSectionId))
            ArchiveHelp.OpenPage(StringSpan.Empty);

        ArchiveHelp.OpenPage(pageSectionId);
    }

    public static bool TryParseCommand(string command, out char cmdId, out StringSpan pageSectionId)
    {
        if (string.IsNullOrEmpty(command))
        {
            cmdId         = '\0';
            pageSectionId = default;
            return false;
        }

        // "?Intro" gives cmdId '?' and pageSectionId "Intro"; "Intro" gives '\0' and "Intro", and
        // still returns true.
        if (ArrayHelper.Contains(m_cmdPrefixes, command[0]))
        {
            cmdId         = command[0];
            pageSectionId = new StringSpan(command, 1, command.Length - 1);
            return true;
        }

        cmdId         = '\0';
        pageSectionId = command;
        return true;
    }

    /// <summary>
    /// Splits pageAndSectionId by '#', pageId before '#', sectionId after '#'
    /// </summary>
    public static void SplitPageId(StringSpan pageAndSectionId, out StringSpan pageId, out StringSpan sectionId)
    {
        // IndexOf finds the first separator, so "A#B#C" gives page "A" and section "B#C", and "A#"
        // gives an empty section.
        int hashPos = pageAndSectionId.IsEmpty ? -1 : pageAndSectionId.IndexOf(SectionSeparator);
        if (hashPos == -1)
        {
            pageId     = pageAndSectionId;
            sectionId  = default;
            return;
        }

        pageId    = pageAndSectionId.Substring(0, hashPos);
        // Count - hashPos - 1 is the length after the separator: for "Page#Sec" (Count 8, hashPos
        // 4) that is 3.
        sectionId = pageAndSectionId.Substring(hashPos + 1, pageAndSectionId.Count - hashPos - 1);
    }

    public static bool TryGetPageInfo(StringSpan pageId, out string pageName, out Sprite icon)
    {
        // Returns false with null outputs when the help window has no HelpScreenUI or the page id
        // is not in its Pages.
        if (GameWindows.Help.TryGetComponentSafe(out HelpScreenUI help))
        {
            if (help.Pages.TryGetValue(pageId, out HelpPageUI page))
            {
                pageName = page.PageName;
                icon     = page.PageIcon;
                return true;
            }
        }

        pageName = null;
        icon     = null;
        return false;
    }

    public static bool RaycastComponent<T>(Transform camera, out T component)
    {
        // Casts a ray up to 30 units along the camera's forward direction against the
        // physical-object mask, including triggers. It then searches the hit object and its
        // parents for T.
        if (SubTriggerContainer.Raycast(camera.position, camera.forward, out RaycastHit hit, out Transform hitTransform, 30f, Layers.MaskPhysicalObject, QueryTriggerInteraction.Collide))
        {
            if (hitTransform.gameObject.TryGetComponentInParent(out component))
                return true;
        }

        component = default;
        return false;
    }

    public static bool Raycast(Transform camera, out IHelpProvider pageRef)
    {
        // A provider whose HelpCommand is null or empty is treated as no hit.
        return RaycastComponent(camera, out pageRef) && !string.IsNullOrEmpty(pageRef.HelpCommand);
    }
}
