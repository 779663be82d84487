/*
 * Data access for an NC tool magazine: tools belong to families and can be mounted in shanks, and
 * shanks occupy magazine positions. All queries and saves go through one Entity Framework context
 * that each controller instance owns, so entities returned by one method stay tracked and are
 * written by any later SaveChanges. Read methods load Db models with eager includes and convert
 * them to DTOs by casting. Shank DTOs also get the largest left and right sizes of the families of
 * their tools. Edit methods change tracked or attached entities and save at once, and
 * export/import moves tools, families and shanks between installations without magazine placement.
 */
using Step.Model.DatabaseModels;
using Step.Model.DTOModels.MachineModels;
using Step.Model.DTOModels.ToolModels;
using Step.Utils;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Step.Database.Controllers
{
    /// <summary>
    /// Owns its DatabaseContext, so each instance must be disposed, for example in a using block,
    /// to release the connection.
    /// </summary>
    public class NcToolManagerController : IDisposable
    {
        /// <summary>
        /// The single context shared by every method; entities it returns remain tracked until the
        /// controller is disposed.
        /// </summary>
        public DatabaseContext dbCtx;

        public NcToolManagerController()
        {
            dbCtx = new DatabaseContext();
        }

        public void Dispose()
        {
            dbCtx.Dispose();
        }

        //***************************************************************************************************
        // MAGAZINE TOOLS
        //***************************************************************************************************

        #region Magazine Tools

        public List<DbNcFamilyModel> FindFamilies()
        {
            return dbCtx.Families.Include("Tools").ToList();
        }

        public List<DTONcFamilyModel> GetFamilies()
        {
            return FindFamilies().Select(x => (DTONcFamilyModel)x).ToList();
        }

        public List<DbNcFamilyModel> FindFamiliesByShankId(int shankId)
        {
            DbNcShankModel shank = FindShankWithTools(shankId);
            // Expects an existing shank, since FindShankWithTools returns null for an unknown id.
            // Ids may repeat: tools in families 3, 3 and 5 give [3, 3, 5].
            short[] ids = shank.Tools.Select(x => x.FamilyId).ToArray();
            // Filtering is done in memory over all families, and each matching family is returned
            // once, so [3, 3, 5] yields families 3 and 5.
            return FindFamilies().Where(x => ids.Contains(x.FamilyId)).ToList();
        }

        public DbNcToolModel FindTool(int toolId)
        {
            // Null when no tool has this id; no navigation properties are loaded.
            return dbCtx.Tools.Where(x => x.ToolId == toolId).FirstOrDefault();
        }

        public DbNcToolModel FindToolWithDependencies(int toolId)
        {
            // The lambda Include overloads come from System.Data.Entity and load the tool's Family
            // and Shank in the same query.
            return dbCtx.Tools.Where(x => x.ToolId == toolId).Include(x => x.Family).Include(x => x.Shank).FirstOrDefault();
        }

        public DbNcShankModel FindShankWithTools(int shankId)
        {
            return dbCtx.Shanks.Include("Tools").Where(x => x.ShankId == shankId).FirstOrDefault();
        }

        public DbNcFamilyModel FindFamily(int familyId)
        {
            return dbCtx.Families.Where(x => x.FamilyId == familyId).Include(x => x.Tools).FirstOrDefault();
        }

        public List<DbNcToolModel> FindToolsWithDependencies()
        {
            // Every tool with its Family and Shank loaded eagerly by string path.
            return dbCtx.Tools.Include("Family").Include("Shank").ToList();
        }

        public List<DbNcToolModel> FindToolsByShankIdWithDependencies(int shankId)
        {
            // Loads all tools with dependencies and filters by shank in memory.
            return FindToolsWithDependencies().Where(x => x.ShankId == shankId).ToList();
        }

        public List<DbNcToolModel> FindTools()
        {
            return dbCtx.Tools.ToList();
        }

        public List<DTONcToolModel> GetTools()
        {
            // Family and Shank are loaded before the cast so the conversion finds them populated.
            List<DbNcToolModel> items = FindToolsWithDependencies();
            return items.Select(x => (DTONcToolModel)x).ToList();
        }

        #endregion Magazine Tools

        //***************************************************************************************************
        // SHANKS
        //***************************************************************************************************

        #region Shanks

        public List<DbNcShankModel> FindShanks()
        {
            // Shanks come with their MagazinePosition navigation loaded.
            return dbCtx.Shanks.Include("MagazinePosition").ToList();
        }

        public DbNcShankModel FindShank(int shankId)
        {
            return dbCtx.Shanks.Where(x => x.ShankId == shankId).FirstOrDefault();
        }

        public DbNcShankModel FindShanksByPositions(int magazineId, int positionId)
        {
            // Returns at most one shank, the first at that magazine and position, after loading
            // all shanks and filtering in memory.
            return FindShanks().Where(x => x.MagazineId == magazineId && x.PositionId == positionId).FirstOrDefault();
        }

        public List<DbNcShankModel> FindShanksByFamilyId(int familyId)
        {
            // Tools without a shank are excluded, so no null entries appear. The same shank is
            // listed once per matching tool: two tools of family 4 in shank 9 give shank 9 twice.
            return dbCtx.Tools.Include("Shank").Where(x => x.FamilyId == familyId && x.ShankId != null).Select(x => x.Shank).ToList();
        }

        public DbNcShankModel FindShankByToolId(int toolId)
        {
            // Null when the tool is unknown or not mounted in a shank.
            return dbCtx.Tools.Include("Shank").Where(x => x.ToolId == toolId && x.ShankId != null).Select(x => x.Shank).FirstOrDefault();
        }

        public List<DTONcShankModel> GetShanks()
        {
            // Each shank is loaded with its Tools; GetShanksWithSpace reads the converted
            // ChildsTools.
            List<DbNcShankModel> shanks = dbCtx.Shanks.Include("Tools").ToList();
            List<DTONcShankModel> items = shanks.Select(x => (DTONcShankModel)x).ToList();
            return items;
        }

        public List<DTONcShankModel> GetShanksWithSpace()
        {
            List<DTONcShankModel> items = GetShanks();
            // All families are converted once and reused for every shank instead of being queried
            // per shank.
            List<DTONcFamilyModel> families = GetFamilies();
            foreach (DTONcShankModel item in items)
            {
                // Family ids of the tools in this shank, used to find the families whose sizes
                // bound the space the shank occupies.
                short[] ids = item.ChildsTools.Select(x => x.FamilyId).ToArray();
                List<DTONcFamilyModel> children = families.Where(x => ids.Contains(x.Id)).ToList();
                // A shank without tools keeps whatever MaxRight and MaxLeft the cast gave it.
                if (children.Count() > 0)
                {
                    // The two maxima are taken independently and can come from different families:
                    // sizes (right 10, left 8) and (right 15, left 3) give MaxRight 15 and MaxLeft
                    // 8.
                    item.MaxRight = children.Max(x => x.RightSize);
                    item.MaxLeft = children.Max(x => x.LeftSize);
                }
            }
            return items;
        }

        public DTONcShankModel GetShank(int shankId)
        {
            // Builds the space data for every shank and then picks one; null for an unknown id.
            return GetShanksWithSpace().Where(x => x.Id == shankId).FirstOrDefault();
        }

        public List<DbNcMagazinePositionModel> FindMagazinesPositions()
        {
            return dbCtx.MagazinePositions.ToList();
        }

        public List<DbNcMagazinePositionModel> FindMagazinePositions(byte magId)
        {
            return dbCtx.MagazinePositions.Where(x => x.MagazineId == magId).ToList();
        }

        public void GetShankMaxSpaceOccupied(int shankId, out int maxRight, out int maxLeft)
        {
            // Expects a shank that exists and holds at least one tool; with no families, Max on
            // the empty list throws InvalidOperationException.
            List<DbNcFamilyModel> items = FindFamiliesByShankId(shankId);
            maxRight = items.Max(x => x.RightSize);
            maxLeft = items.Max(x => x.LeftSize);
        }

        public List<DTONcMagazinePositionModel> GetMagazinePositions(byte magId)
        {
            // Every configured position of this magazine, converted to DTOs whose ShankId is
            // filled in below.
            List<DTONcMagazinePositionModel> positions = FindMagazinePositions(magId).Select(x => (DTONcMagazinePositionModel)x).ToList();

            // Takes shanks currently in this magazine and shanks whose origin is this magazine but
            // which are now elsewhere or unloaded.
            List<DbNcShankModel> shanks = dbCtx.Shanks.Where(x => x.MagazineId == magId || x.OriginMagazineId == magId).ToList();
            foreach (DbNcShankModel shank in shanks)
            {
                DTONcMagazinePositionModel pos = null;
                // A shank in this magazine marks its current position; otherwise it marks its
                // origin position, which stays tied to it while it is away.
                if (shank.MagazineId == magId)
                    pos = positions.Where(x => x.PositionId == shank.PositionId).FirstOrDefault();
                else
                    pos = positions.Where(x => x.PositionId == shank.OriginPositionId).FirstOrDefault();
                // Shanks pointing at a position missing from the table are skipped. If two shanks
                // map to the same position, the later one in the query result wins.
                if (pos != null)
                    pos.ShankId = shank.ShankId;
            }

            return positions;
        }

        public DbNcMagazinePositionModel FindMagazinePosition(byte magId, ushort posId)
        {
            return dbCtx.MagazinePositions.Where(x => x.MagazineId == magId && x.PositionId == posId).FirstOrDefault();
        }

        public List<DTONcShankModel> GetMountedShanks(int magazineId)
        {
            // Includes shanks whose origin is this magazine even when they currently sit
            // elsewhere.
            List<DTONcShankModel> items = GetShanksWithSpace().Where(x => x.MagazineId == magazineId || x.OriginMagazineId == magazineId).ToList();
            return items;
        }

        public List<DbNcToolModel> GetMountedTools()
        {
            // Mounted means the tool has a shank and that shank has a current magazine.
            List<DbNcToolModel> items = FindToolsWithDependencies().Where(x => x.Shank != null && x.Shank.MagazineId != null).ToList();
            return items;
        }

        public List<DTONcShankModel> GetAvailableShanksWithChilds()
        {
            // Shanks with no current magazine that hold at least one tool.
            List<DTONcShankModel> items = GetShanksWithSpace().Where(x => x.MagazineId == null && x.ChildsTools.Count > 0).ToList();
            return items;
        }

        public List<DTONcToolModel> GetAvailableTools()
        {
            // A ShankId of null or 0 both count as not mounted.
            List<DTONcToolModel> items = GetTools().Where(x => x.ShankId == null || x.ShankId == 0).ToList();
            return items;
        }

        #endregion Shanks

        //***************************************************************************************************
        // EDIT MAGAZINE TOOLS
        //***************************************************************************************************

        #region Edit Magazine Tools

        public DbNcToolModel AddTool(DTONewNcToolModel dtoTool, short toolId)
        {
            // The DTO is converted to the Db model by an implicit conversion.
            DbNcToolModel tool = dtoTool;
            // An id of 0 asks for the first free id among all existing tool ids; any other value
            // is used as given.
            if (toolId == 0)
                tool.ToolId = dbCtx.Tools.Select(x => x.ToolId).ToList().GetFirstFreeId();
            else
                tool.ToolId = toolId;
            dbCtx.Tools.Add(tool);
            dbCtx.SaveChanges();
            // After saving, both references are loaded so the returned tool carries its Family and
            // Shank.
            dbCtx.Entry(tool).Reference(x => x.Family).Load();
            dbCtx.Entry(tool).Reference(x => x.Shank).Load();
            return tool;
        }

        public DbNcToolModel UpdateTool(int toolId, DTONewNcToolModel dtoTool)
        {
            // Expects an existing tool id; FindTool returns null otherwise.
            DbNcToolModel dbTool = this.FindTool(toolId);
            // Status comes from the Db-model conversion of the DTO and is set separately from
            // CopyProperties.
            dbTool.Status = ((DbNcToolModel)dtoTool).Status;
            // The current ShankId is kept across CopyProperties and restored, so an update never
            // moves the tool between shanks.
            short? shankId = dbTool.ShankId;
            dtoTool.CopyProperties(dbTool);
            dbTool.ShankId = shankId;
            dbCtx.SaveChanges();
            return dbTool;
        }

        public DbNcToolModel UpdateToolOffset(int toolId, int position, short offsetId)
        {
            DbNcToolModel dbTool = this.FindTool(toolId);
            // Positions 1 to 3 select an offset slot; any other value changes nothing, but the
            // tool is still saved and returned.
            switch (position)
            {
                case 1:
                    {
                        dbTool.OffsetId1 = offsetId;
                        break;
                    }
                case 2:
                    {
                        dbTool.OffsetId2 = offsetId;
                        break;
                    }
                case 3:
                    {
                        dbTool.OffsetId3 = offsetId;
                        break;
                    }
            }
            dbCtx.SaveChanges();
            return dbTool;
        }

        public void DeleteTool(int toolId)
        {
            DbNcToolModel tool = FindTool(toolId);
            // An unknown id is ignored here, as in DeleteFamily and DeleteNcShank.
            if (tool != null)
                DeleteTool(tool);
        }

        public void DeleteTool(DbNcToolModel tool)
        {
            // The tool must be tracked by this context, as tools returned by FindTool are.
            dbCtx.Tools.Remove(tool);
            dbCtx.SaveChanges();
        }

        public DbNcFamilyModel AddFamily(DTONcFamilyModel family)
        {
            DbNcFamilyModel newFamily = family;

            // A FamilyId of 0 asks for the first free id among existing families.
            if (newFamily.FamilyId == 0)
                newFamily.FamilyId = dbCtx.Families.Select(x => x.FamilyId).ToList().GetFirstFreeId();
            // The name is always derived from the id, whatever the DTO held: id 7 gives "Family7".
            newFamily.Name = "Family" + newFamily.FamilyId;
            dbCtx.Families.Add(newFamily);
            dbCtx.SaveChanges();
            return newFamily;
        }

        public DbNcFamilyModel UpdateFamily(int familyId, DTONewNcFamilyModel family)
        {
            // Expects an existing family id; FindFamily returns null otherwise.
            DbNcFamilyModel dbFamily = this.FindFamily(familyId);
            family.CopyProperties(dbFamily);
            // CoolingByte is assigned after CopyProperties, so the converted value is the one
            // saved.
            dbFamily.CoolingByte = ((DbNcFamilyModel)family).CoolingByte;
            dbCtx.SaveChanges();
            // Tools are loaded again after the save so the returned family lists its current
            // tools.
            dbCtx.Entry(dbFamily).Collection(x => x.Tools).Load();
            return dbFamily;
        }

        public void DeleteFamily(int famId)
        {
            DbNcFamilyModel fam = FindFamily(famId);
            if (fam != null)
                dbCtx.Families.Remove(fam);
            // Runs even when no family was found, in which case nothing is pending and nothing is
            // written.
            dbCtx.SaveChanges();
        }

        public DbNcShankModel AddShank(DTONewNcShankModel shank, short shankId = 0)
        {
            DbNcShankModel dbShank = shank;
            // As in AddTool: 0, the default, picks the first free shank id; any other value is
            // used as given.
            if (shankId == 0)
                dbShank.ShankId = dbCtx.Shanks.Select(x => x.ShankId).ToList().GetFirstFreeId();
            else
                dbShank.ShankId = shankId;
            dbCtx.Shanks.Add(dbShank);
            dbCtx.SaveChanges();
            return dbShank;
        }

        public DbNcShankModel UpdateShank(int shankId, DTONewNcShankModel dtoShank)
        {
            // An unknown id passes null on to the overload below.
            DbNcShankModel shank = this.FindShankWithTools(shankId);
            return UpdateShank(shank, dtoShank);
        }

        public DbNcShankModel UpdateShank(DbNcShankModel dbShank, DTONewNcShankModel dtoShank)
        {
            // Only Balluf and MagazinePositionType are written; placement and tools are left
            // unchanged.
            dbShank.Balluf = (int?)dtoShank.Balluf;
            dbShank.MagazinePositionType = dtoShank.MagazinePositionType;
            dbCtx.SaveChanges();
            // Tools are loaded after saving so the returned shank lists them.
            dbCtx.Entry(dbShank).Collection(x => x.Tools).Load();
            return dbShank;
        }

        public DbNcShankModel DeleteNcShank(int shankId)
        {
            // Returns the removed shank, or null when the id is unknown.
            DbNcShankModel dbShank = this.FindShankWithTools(shankId);
            if (dbShank != null)
                DeleteNcShank(dbShank);
            return dbShank;
        }

        public void DeleteNcShank(DbNcShankModel shank)
        {
            dbCtx.Shanks.Remove(shank);
            dbCtx.SaveChanges();
        }

        public DbNcMagazinePositionModel UpdatePosition(DbNcMagazinePositionModel dbPos, DTONcMagazinePositionModel dtoPos)
        {
            // Attach makes the context track dbPos so the changes below are saved. It throws if
            // the context already tracks another instance with the same key.
            dbCtx.MagazinePositions.Attach(dbPos);
            dbPos.Type = dtoPos.Type;
            dbPos.Disabled = dtoPos.Disabled;
            dbCtx.SaveChanges();
            return dbPos;
        }

        public DbNcMagazinePositionModel LoadShankInMagazine(byte magazineId, ushort positionId, DbNcShankModel shank)
        {
            // Mounting sets both the current and the origin placement to the same slot.
            dbCtx.Shanks.Attach(shank);
            shank.MagazineId = magazineId;
            shank.PositionId = positionId;
            shank.OriginMagazineId = magazineId;
            shank.OriginPositionId = positionId;
            dbCtx.SaveChanges();
            return FindMagazinePosition(magazineId, positionId);
        }

        public DbNcMagazinePositionModel LoadShankInMagazineWithoutOrigin(byte magazineId, ushort positionId, DbNcShankModel shank)
        {
            // Only the current placement changes. The origin stays, so GetMagazinePositions and
            // GetMountedShanks still associate the shank with its origin slot.
            dbCtx.Shanks.Attach(shank);
            shank.MagazineId = magazineId;
            shank.PositionId = positionId;
            dbCtx.SaveChanges();
            return FindMagazinePosition(magazineId, positionId);
        }

        public DbNcMagazinePositionModel UnloadShankInMagazine(byte magazineId, ushort positionId, DbNcShankModel shank)
        {
            // Unloading clears current and origin placement. The magazine and position arguments
            // serve only to return the slot that was left.
            dbCtx.Shanks.Attach(shank);
            shank.MagazineId = null;
            shank.PositionId = null;
            shank.OriginMagazineId = null;
            shank.OriginPositionId = null;
            dbCtx.SaveChanges();
            return FindMagazinePosition(magazineId, positionId);
        }

        public DTONcShankModel LoadToolIntoShank(DbNcToolModel tool, short shankId)
        {
            dbCtx.Tools.Attach(tool);
            tool.ShankId = shankId;
            dbCtx.SaveChanges();
            // Returns the refreshed shank DTO, rebuilt from all shanks so its space figures
            // include the new tool.
            return GetShank(shankId);
        }

        public DTONcShankModel UnloadToolFromShank(DbNcToolModel tool)
        {
            dbCtx.Tools.Attach(tool);
            // The old shank id is read before it is cleared; for a tool not in a shank it is null
            // and Value throws.
            int? shankId = tool.ShankId;
            tool.ShankId = null;
            dbCtx.SaveChanges();
            return GetShank(shankId.Value);
        }

        public void SetupMagazinePositions(List<DbNcMagazinePositionModel> config)
        {
            // Inserts every given position in one save.
            dbCtx.MagazinePositions.AddRange(config);
            dbCtx.SaveChanges();
        }

        public void UpdateToolsData(List<DbNcToolModel> tools)
        {
            foreach (DbNcToolModel tool in tools)
            {
                // Each incoming tool must exist; a missing id gives null and Entry throws.
                DbNcToolModel t = dbCtx.Tools.Where(x => x.ToolId == tool.ToolId).FirstOrDefault();
                // SetValues copies the scalar values of the detached tool onto the tracked one.
                // All changes are written by the single save after the loop.
                dbCtx.Entry(t).CurrentValues.SetValues(tool);
            }
            dbCtx.SaveChanges();
        }

        #endregion Edit Magazine Tools

        //***************************************************************************************************
        // EXPORT / IMPORT TOOLS
        //***************************************************************************************************

        #region Export / Import Tools

        public DTOExportToolTableModel GetExportData()
        {
            // The export carries no placement. Position fields are cleared on untracked copies of
            // the shanks so an import never lands them in a magazine slot, and a later save keeps
            // the real placement.
            return new DTOExportToolTableModel()
            {
                Tools = FindTools(),
                Families = FindFamilies(),
                Shanks = dbCtx.Shanks.AsNoTracking().Include("MagazinePosition").ToList().Select(x =>
                {
                    x.MagazineId = null;
                    x.PositionId = null;
                    x.OriginMagazineId = null;
                    x.OriginPositionId = null;
                    return x;
                }).ToList()
            };
        }

        public List<DTOImportStatusModel> ImportData(DTOExportToolTableModel data)
        {
            List<DTOImportStatusModel> result = new List<DTOImportStatusModel>();

            // Snapshots of existing records taken before anything is added; incoming ids are
            // checked against these lists only.
            List<DbNcToolModel> tools = FindTools();
            List<DbNcFamilyModel> families = FindFamilies();
            List<DbNcShankModel> shanks = FindShanks();
            // If no magazine positions are configured, the check below returns an empty status
            // list and nothing is imported or saved.
            List<DbNcMagazinePositionModel> machineMagazine = FindMagazinesPositions();

            //---------------------------
            // Il magazzino è stato installato?
            if (machineMagazine.Count() == 0)
                return new List<DTOImportStatusModel>();

            //---------------------------
            // FAMILIES
            if (data.Families != null)
            {
                foreach (DbNcFamilyModel family in data.Families)
                {
                    // Only unknown ids are added. A known id is reported as UPDATED, but the
                    // incoming family is not attached, so its values are not written.
                    if (families.FirstOrDefault(x => x.FamilyId == family.FamilyId) == null)
                    {
                        dbCtx.Families.Add(family);
                        result.Add(new DTOImportStatusModel() { Id = family.FamilyId, Status = IMPORT_STATUS.IMPORTED.ToString(), Type = "FAMILY" });
                    }
                    else
                    {
                        result.Add(new DTOImportStatusModel() { Id = family.FamilyId, Status = IMPORT_STATUS.UPDATED.ToString(), Type = "FAMILY" });
                    }
                }
            }

            //---------------------------
            // SHANKS
            if (data.Shanks != null)
            {
                foreach (DbNcShankModel shank in data.Shanks)
                {
                    // Same rule as for families. Exported shanks carry no placement, so imported
                    // shanks arrive unmounted.
                    if (shanks.FirstOrDefault(x => x.ShankId == shank.ShankId) == null)
                    {
                        dbCtx.Shanks.Add(shank);
                        result.Add(new DTOImportStatusModel() { Id = shank.ShankId, Status = IMPORT_STATUS.IMPORTED.ToString(), Type = "SHANK" });
                    }
                    else
                    {
                        result.Add(new DTOImportStatusModel() { Id = shank.ShankId, Status = IMPORT_STATUS.UPDATED.ToString(), Type = "SHANK" });
                    }
                }
            }

            //---------------------------
            // TOOLS
            if (data.Tools != null)
            {
                foreach (DbNcToolModel tool in data.Tools)
                {
                    // Same rule for tools: new ids are added, known ids are only reported as
                    // UPDATED.
                    if (tools.FirstOrDefault(x => x.ToolId == tool.ToolId) == null)
                    {
                        dbCtx.Tools.Add(tool);
                        result.Add(new DTOImportStatusModel() { Id = tool.ToolId, Status = IMPORT_STATUS.IMPORTED.ToString(), Type = "TOOL" });
                    }
                    else
                    {
                        result.Add(new DTOImportStatusModel() { Id = tool.ToolId, Status = IMPORT_STATUS.UPDATED.ToString(), Type = "TOOL" });
                    }
                }
            }

            // One SaveChanges writes all queued families, shanks and tools; EF6 runs it in a
            // transaction, so a failure writes none of them.
            dbCtx.SaveChanges();

            return result;
        }

        #endregion Export / Import Tools
    }
}
