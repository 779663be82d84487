/*
 * Exercises NcToolManagerController on the tool table: families, shanks, tools and magazine
 * positions. The constructor drops and restarts the database for every test, so ids begin at 1 and
 * no rows carry over between tests. Tests add rows through one controller and often read them back
 * with a second instance, so the values come from the database. The last test exports from one
 * database, starts another and imports into it.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Step.Database.Controllers;
using Step.Model.DatabaseModels;
using Step.Model.DTOModels.MachineModels;
using Step.Model.DTOModels.ToolModels;
using Xunit;

namespace Step.Database.Tests
{
    public class ToolTests
    {
        public ToolTests()
        {
            Assert.True(TestDatabase.StartNew());
        }

        private static DTONcFamilyModel Family(short id, int right, int left)
        {
            // Cooling packs into a byte with the first entry as bit 0, so true, false, true gives
            // 1 + 4 = 5.
            return new DTONcFamilyModel { Id = id, RightSize = right, LeftSize = left, Cooling = new[] { true, false, true } };
        }

        private static void SetupMagazine(NcToolManagerController tools, byte magazine, int positions)
        {
            // Creates positions 1 to the given count in one magazine, all of type 1.
            tools.SetupMagazinePositions(Enumerable.Range(1, positions).Select(p => new DbNcMagazinePositionModel { MagazineId = magazine, PositionId = p, Type = 1 }).ToList());
        }

        [Fact]
        public void ToolTableIsBuiltReadAndEdited()
        {
            using (var tools = new NcToolManagerController())
            {
                // Id 0 asks for the first free id, so the family becomes 1 with the default name
                // Family1.
                var family = tools.AddFamily(Family(0, 10, 30));
                Assert.Equal(new object[] { (short)1, "Family1", (byte)5 }, new object[] { family.FamilyId, family.Name, family.CoolingByte });
                // The cooling array false, true packs to 2 by the same bit order.
                var updatedFamily = tools.UpdateFamily(1, new DTONewNcFamilyModel { Name = "Drills", RightSize = 12, LeftSize = 31, Cooling = new[] { false, true } });
                Assert.Equal(new object[] { "Drills", 12, 31, (byte)2 }, new object[] { updatedFamily.Name, updatedFamily.RightSize, updatedFamily.LeftSize, updatedFamily.CoolingByte });

                var shank = tools.AddShank(new DTONewNcShankModel { Balluf = 7, MagazinePositionType = 2 });
                Assert.Equal(1, shank.ShankId);
                Assert.Equal(9, tools.UpdateShank(shank.ShankId, new DTONewNcShankModel { Balluf = 9, MagazinePositionType = 3 }).Balluf);

                // The last argument 0 asks for the first free tool id, and Status packs like
                // cooling, so false, true gives 2.
                var tool = tools.AddTool(new DTONewNcToolModel { FamilyId = 1, ShankId = shank.ShankId, Status = new[] { false, true }, OffsetId1 = 4 }, 0);
                Assert.Equal(new object[] { (short)1, "Drills", (short)1, 2 }, new object[] { tool.ToolId, tool.Family.Name, tool.Shank.ShankId, tool.Status });
                // A null ShankId keeps the current shank 1, Status true packs to 1, and OffsetId1,
                // left unset, comes back 0.
                var updated = tools.UpdateTool(tool.ToolId, new DTONewNcToolModel { FamilyId = 1, ShankId = null, Status = new[] { true }, OffsetId2 = 8 });
                Assert.Equal(new object[] { (short?)1, 1, (short)8 }, new object[] { updated.ShankId, updated.Status, updated.OffsetId2 });
                // Sets offset number 3 to 6. The check below expects the object returned by
                // UpdateTool to show this change too.
                Assert.Equal(6, tools.UpdateToolOffset(tool.ToolId, 3, 6).OffsetId3);
                Assert.Equal(new short[] { 0, 8, 6 }, new[] { updated.OffsetId1, updated.OffsetId2, updated.OffsetId3 });
                // The given row is written over the stored tool: status 3, offset 1 set to 9, and
                // offset 3 back to 0.
                tools.UpdateToolsData(new List<DbNcToolModel> { new DbNcToolModel { ToolId = tool.ToolId, FamilyId = 1, ShankId = 1, Status = 3, OffsetId1 = 9 } });
            }
            // A fresh controller reads from the database, so the checks see only what was saved.
            using (var tools = new NcToolManagerController())
            {
                var stored = tools.FindToolWithDependencies(1);
                Assert.Equal(new object[] { 3, (short)9, (short)0 }, new object[] { stored.Status, stored.OffsetId1, stored.OffsetId3 });
                Assert.Equal("Drills", stored.Family.Name);
                Assert.Single(tools.GetTools());
                Assert.Single(tools.FindToolsByShankIdWithDependencies(1));
                Assert.Equal(1, tools.FindShankByToolId(1).ShankId);
                Assert.Single(tools.FindShanksByFamilyId(1));
                Assert.Equal(1, tools.FindFamiliesByShankId(1).Single().FamilyId);
                Assert.Equal(1, tools.GetFamilies().Single().Id);

                // Deleting the unknown id 99 is expected to pass without error and leave tool 1 in
                // place.
                tools.DeleteTool(99);
                tools.DeleteTool(1);
                Assert.Empty(tools.FindTools());
                Assert.Equal(1, tools.DeleteNcShank(1).ShankId);
                Assert.Empty(tools.FindShanks());
                tools.DeleteFamily(1);
                Assert.Empty(tools.FindFamilies());
            }
        }

        [Fact]
        public void NewIdsTakeTheFirstFreeOne()
        {
            using (var tools = new NcToolManagerController())
            {
                // With families 1 and 3 present, id 0 takes the free id 2, and the default name
                // follows the given id, as Family3 shows.
                tools.AddFamily(Family(1, 0, 0));
                tools.AddFamily(Family(3, 0, 0));
                Assert.Equal(2, tools.AddFamily(Family(0, 0, 0)).FamilyId);
                Assert.Equal("Family3", tools.FindFamily(3).Name);
                // An explicit id 5 is used as given, while a shank without one takes the first
                // free id, 1.
                Assert.Equal(5, tools.AddShank(new DTONewNcShankModel(), 5).ShankId);
                Assert.Equal(1, tools.AddShank(new DTONewNcShankModel()).ShankId);
                // Tool id 2 is taken first, so requests for a free id then get 1 and 3.
                tools.AddTool(new DTONewNcToolModel { FamilyId = 1 }, 2);
                Assert.Equal(1, tools.AddTool(new DTONewNcToolModel { FamilyId = 1 }, 0).ToolId);
                Assert.Equal(3, tools.AddTool(new DTONewNcToolModel { FamilyId = 1 }, 0).ToolId);
            }
        }

        [Fact]
        public void ShankSpaceIsTheWidestRightAndLeftOfItsToolFamilies()
        {
            using (var tools = new NcToolManagerController())
            {
                // A shank's space is the widest of each side over its tools. Family 1 spans 10
                // right and 30 left, and family 2 spans 25 and 5, so with both loaded the shank
                // shows max(10, 25) = 25 right and max(30, 5) = 30 left.
                tools.AddFamily(Family(1, 10, 30));
                tools.AddFamily(Family(2, 25, 5));
                tools.AddShank(new DTONewNcShankModel(), 1);
                tools.AddShank(new DTONewNcShankModel(), 2);
                var first = tools.AddTool(new DTONewNcToolModel { FamilyId = 1 }, 0);
                var second = tools.AddTool(new DTONewNcToolModel { FamilyId = 2 }, 0);

                var loaded = tools.LoadToolIntoShank(first, 1);
                Assert.Equal(new[] { 10, 30 }, new[] { loaded.MaxRight, loaded.MaxLeft });
                loaded = tools.LoadToolIntoShank(second, 1);
                Assert.Equal(new[] { 25, 30 }, new[] { loaded.MaxRight, loaded.MaxLeft });
                Assert.Equal(2, loaded.ChildsTools.Count);
                // The out parameters give the same widths, an empty shank shows 0 and 0, and an
                // unknown shank id gives null.
                tools.GetShankMaxSpaceOccupied(1, out int right, out int left);
                Assert.Equal(new[] { 25, 30 }, new[] { right, left });
                Assert.Equal(new[] { 0, 0 }, new[] { tools.GetShank(2).MaxRight, tools.GetShank(2).MaxLeft });
                Assert.Null(tools.GetShank(9));

                // Unloading the second tool leaves only family 1, so the right side drops back to
                // 10, and that tool becomes the only one without a shank.
                var unloaded = tools.UnloadToolFromShank(second);
                Assert.Equal(new[] { 10, 30 }, new[] { unloaded.MaxRight, unloaded.MaxLeft });
                Assert.Equal(new short[] { second.ToolId }, tools.GetAvailableTools().Select(t => t.Id).ToArray());
            }
        }

        [Fact]
        public void MagazineShowsShanksAtTheirPlaceOrTheirOriginWhenAway()
        {
            using (var tools = new NcToolManagerController())
            {
                // Magazine 1 gets positions 1 to 3 and magazine 2 positions 1 to 2, five in all.
                SetupMagazine(tools, 1, 3);
                SetupMagazine(tools, 2, 2);
                Assert.Equal(5, tools.FindMagazinesPositions().Count);
                Assert.Equal(2, tools.FindMagazinePositions(2).Count);
                var position = tools.FindMagazinePosition(1, 2);
                var changed = tools.UpdatePosition(position, new DTONcMagazinePositionModel { Type = 7, Disabled = true });
                Assert.Equal(new object[] { 7, true }, new object[] { changed.Type, changed.Disabled });

                tools.AddFamily(Family(1, 4, 6));
                var shank = tools.AddShank(new DTONewNcShankModel(), 1);
                var empty = tools.AddShank(new DTONewNcShankModel(), 2);
                var spare = tools.AddShank(new DTONewNcShankModel(), 3);
                tools.AddTool(new DTONewNcToolModel { FamilyId = 1, ShankId = 1 }, 0);
                tools.AddTool(new DTONewNcToolModel { FamilyId = 1, ShankId = 3 }, 0);
                tools.AddTool(new DTONewNcToolModel { FamilyId = 1 }, 0);

                // Arguments are magazine, position and shank: shank 1 goes to 1/3 and shank 2 to
                // 1/1, leaving 1/2 free. Shank 3 stays unmounted and is the only available shank
                // carrying a tool.
                Assert.Equal(3, tools.LoadShankInMagazine(1, 3, shank).PositionId);
                tools.LoadShankInMagazine(1, 1, empty);
                Assert.Equal(new short?[] { 2, null, 1 }, tools.GetMagazinePositions(1).Select(p => p.ShankId).ToArray());
                Assert.Equal(1, tools.FindShanksByPositions(1, 3).ShankId);
                Assert.Equal(new short[] { 1, 2 }, tools.GetMountedShanks(1).Select(s => s.Id).ToArray());
                Assert.Equal(new short[] { 3 }, tools.GetAvailableShanksWithChilds().Select(s => s.Id).ToArray());

                // Loading without origin moves shank 1 to 2/2, while magazine 1 still shows it at
                // its origin 1/3 and still counts it as mounted. Tool 1 rides on it, so it is the
                // mounted tool.
                tools.LoadShankInMagazineWithoutOrigin(2, 2, shank);
                Assert.Equal(new short?[] { null, 1 }, tools.GetMagazinePositions(2).Select(p => p.ShankId).ToArray());
                Assert.Equal(new short?[] { 2, null, 1 }, tools.GetMagazinePositions(1).Select(p => p.ShankId).ToArray());
                Assert.Equal(new short[] { 1, 2 }, tools.GetMountedShanks(1).Select(s => s.Id).ToArray());
                Assert.Equal(new short[] { 1 }, tools.GetMountedTools().Select(t => t.ToolId).ToArray());

                // Unloading from 2/2 clears both the current place and the origin, so 1/3 is empty
                // again and no tool stays mounted.
                tools.UnloadShankInMagazine(2, 2, shank);
                Assert.Equal(new short?[] { 2, null, null }, tools.GetMagazinePositions(1).Select(p => p.ShankId).ToArray());
                Assert.Null(tools.FindShanksByPositions(2, 2));
                Assert.Empty(tools.GetMountedTools());
            }
        }

        [Fact]
        public void ExportOfOneDatabaseIsImportedIntoAnother()
        {
            DTOExportToolTableModel export;
            using (var tools = new NcToolManagerController())
            {
                SetupMagazine(tools, 1, 2);
                tools.AddFamily(Family(1, 1, 1));
                tools.AddFamily(Family(2, 2, 2));
                // Shank 1 carries Balluf 5 and sits at magazine 1 position 1, tool 1 is on it, and
                // tool 2 has no shank.
                tools.LoadShankInMagazine(1, 1, tools.AddShank(new DTONewNcShankModel { Balluf = 5 }, 1));
                tools.AddTool(new DTONewNcToolModel { FamilyId = 1, ShankId = 1 }, 1);
                tools.AddTool(new DTONewNcToolModel { FamilyId = 2 }, 2);
                // The JSON round trip detaches the export from the controller's objects, so later
                // changes and the database switch cannot alter it.
                export = JsonConvert.DeserializeObject<DTOExportToolTableModel>(JsonConvert.SerializeObject(tools.GetExportData()));
                // The following check expects shank 1 to keep its place after an empty tool list
                // is written.
                tools.UpdateToolsData(new List<DbNcToolModel>());
            }
            using (var tools = new NcToolManagerController())
                Assert.Equal(new int?[] { 1, 1 }, new int?[] { tools.FindShank(1).MagazineId, tools.FindShank(1).PositionId });
            // The export carries no magazine place or origin for any shank, even for the placed
            // shank 1.
            Assert.All(export.Shanks, s => Assert.Equal(new object[] { null, null, null, null }, new object[] { s.MagazineId, s.PositionId, s.OriginMagazineId, s.OriginPositionId }));

            // Starting the _import database leaves started false, so a later EnsureStarted
            // rebuilds step_test.
            Assert.True(TestDatabase.StartNew(TestDatabase.Name + "_import"));
            using (var tools = new NcToolManagerController())
            {
                // Without magazine positions in the new database, the import is expected to report
                // nothing.
                Assert.Empty(tools.ImportData(export));
                SetupMagazine(tools, 1, 2);
                tools.AddFamily(Family(2, 9, 9));
                // With positions and a family 2 of size 9 present, family 1 is imported and family
                // 2 is reported UPDATED, yet its stored right size stays 9, as checked below.
                var result = tools.ImportData(export);
                Assert.Equal(new[] { "FAMILY 1 IMPORTED", "FAMILY 2 UPDATED", "SHANK 1 IMPORTED", "TOOL 1 IMPORTED", "TOOL 2 IMPORTED" },
                    result.Select(r => r.Type + " " + r.Id + " " + r.Status).ToArray());
            }
            using (var tools = new NcToolManagerController())
            {
                Assert.Equal(9, tools.FindFamily(2).RightSize);
                var shank = tools.FindShankWithTools(1);
                // The imported shank keeps Balluf 5 and its tool but gets no magazine place.
                Assert.Equal(new object[] { 5, null, (short)1 }, new object[] { shank.Balluf, shank.MagazineId, shank.Tools.Single().ToolId });
                Assert.Equal(2, tools.FindTools().Count);
            }
        }
    }
}
