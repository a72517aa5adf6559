/*
 * Checks the plug-in's start-up and housekeeping behaviour through Typed.Run, which starts a fresh
 * host session on each call, feeds it the given command lines and returns everything printed. The
 * assertions read the printed text, the session's load result and command list, the Grasshopper
 * component server, or the static fields and files the commands leave behind. The unit scale
 * factors on SolviFen are static and outlive a session, so the tests that change units restore
 * millimetres in a finally block. The toolbar and settings tests delete their files first, so any
 * file found afterwards must come from the command under test.
 */
using System;
using System.IO;
using Rhino.PlugIns;
using Xunit;

namespace ZenviNia.Tests
{
    /// <summary>
    /// The plug-in and the add-on load in the host; the document-units handlers; the version, MAC address,
    /// thread and toolbar commands; shutdown.
    /// </summary>
    public class LoadTests
    {
        [Fact]
        public void PlugInLoadsWithItsCommands()
        {
            // With no lines, Run only starts a session, which loads the plug-in and sets Session
            // for the asserts below.
            Typed.Run();
            Assert.Equal(LoadReturnCode.Success, Typed.Session.LoadResult);
            Assert.Contains("ggVersion", Typed.Session.CommandNames);
            Assert.Contains("ggMeshResize", Typed.Session.CommandNames);
        }

        [Fact]
        public void AddOnRegistersCategoryAndComponents()
        {
            Typed.Run();
            // The component server is global to Grasshopper, so it is read only after the session
            // has loaded the add-on.
            Grasshopper.Kernel.GH_ComponentServer server = Grasshopper.Instances.ComponentServer;
            Assert.Equal("GG", server.GetCategoryShortName("ZenviNia"));
            Assert.Equal('G', server.GetCategorySymbolName("ZenviNia"));
            Assert.Contains(server.ObjectProxies, p => p.Type == typeof(ZenviNia.GH.BullAnt.ocTree));
            Assert.Equal("26.9.18.8", new ZenviNia.GH.BullAnt.FenraRixBanner().AssemblyVersion);
        }

        [Fact]
        public void ChangingUnitsResetsTheScales()
        {
            try
            {
                // The empty line closes the Units option prompt. For feet the scale to CAD is
                // 1/0.3048, about 3.280839895, checked to 9 places, and the scale back is 0.3048
                // itself.
                Typed.Run("Units", "ModelUnits=Feet", "");
                Assert.Equal(1 / 0.3048, ZenviNia.SolviFen.SolviFen.mScaleToCAD, 9);
                Assert.Equal(0.3048, ZenviNia.SolviFen.SolviFen.mScaleFromCAD, 12);
            }
            finally
            {
                // The scales are static, so they are restored here to keep later tests from seeing
                // feet.
                ZenviNia.SolviFen.SolviFen.setScales(Rhino.UnitSystem.Millimeters);
            }
        }

        [Fact]
        public void OpeningADocumentResetsTheScales()
        {
            string path = Path.Combine(Path.GetTempPath(), "zenvinia-open-test.txt");
            // The file holds only a units line. Opening it in inches should give a scale to CAD of
            // 1/0.0254, about 39.37.
            File.WriteAllText(path, "units Inches\n");
            try
            {
                string output = Typed.Run("Open", path);
                Assert.Contains("Open: Success", output);
                Assert.Equal(1 / 0.0254, ZenviNia.SolviFen.SolviFen.mScaleToCAD, 9);
            }
            finally
            {
                ZenviNia.SolviFen.SolviFen.setScales(Rhino.UnitSystem.Millimeters);
            }
        }

        [Fact]
        public void VersionPrintsTheAssemblyVersion()
        {
            string output = Typed.Run("ggVersion");
            // The number is printed twice, once in the full assembly-name form and once after "
            // Version".
            Assert.Contains("ZenviNia, Version=26.9.18.8", output);
            Assert.Contains(" Version 26.9.18.8", output);
        }

        [Fact]
        public void MacAddressPrintsItsHeading()
        {
            string output = Typed.Run("ggMACAddress");
            Assert.Contains("MAC Addresses", output);
            Assert.Contains("ggMACAddress: Success", output);
        }

        [Fact]
        public void CreateThreadGreetsAndCancels()
        {
            string output = Typed.Run("ggCreateThread");
            Assert.Contains("Hello Allan", output);
            Assert.Contains("ggCreateThread: Cancel", output);
        }

        [Fact]
        public void LoadToolbarsCopiesTheSharedFileOrReportsItMissing()
        {
            string user = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZenviNia", "ZenviNia.rui");
            string shared = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZenviNia", "ZenviNia.rui");
            // Both copies are removed, so the first run must take the missing-file branch and must
            // not create the user file.
            File.Delete(user);
            File.Delete(shared);
            string output = Typed.Run("ggLoadToolbars");
            Assert.Contains("XX Missing ZenviNia Rhino User Interface file!", output);
            Assert.False(File.Exists(user));

            // Either folder may not exist yet, and CreateDirectory does nothing when it already
            // does.
            Directory.CreateDirectory(Path.GetDirectoryName(shared));
            Directory.CreateDirectory(Path.GetDirectoryName(user));
            File.WriteAllText(shared, "toolbars");
            try
            {
                output = Typed.Run("ggLoadToolbars");
                Assert.DoesNotContain("XX Missing", output);
                Assert.Equal("toolbars", File.ReadAllText(user));
                Assert.Contains("ggLoadToolbars: Success", output);
            }
            finally
            {
                // Both files are removed so that later runs start without them.
                File.Delete(shared);
                File.Delete(user);
            }
        }

        [Fact]
        public void ShutdownSavesTheSettingsFile()
        {
            Typed.Run();
            string settings = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZenviNia", "S60451.xml");
            // Deleting first means the file can only exist afterwards if Shutdown wrote it.
            File.Delete(settings);
            Typed.Session.Shutdown();
            Assert.True(File.Exists(settings));
        }
    }
}
