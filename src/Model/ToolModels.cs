/*
 * Holds the client-side shapes of the tool table and the casts between them and the database
 * entities. Flag arrays on the client become bit-packed integers through Bits: family cooling is
 * packed into a byte and tool status into an int. The New classes carry what a client sends to
 * create a row and cast to entities whose key stays 0; the derived classes add the key and the
 * casts back from stored rows. The export shape holds the three entity lists as they are, which is
 * why those entities keep their navigations out of JSON.
 */
using System.Collections.Generic;
using System.Linq;
using Step.Model.DatabaseModels;

namespace Step.Model.DTOModels.ToolModels
{
    public enum IMPORT_STATUS
    {
        IMPORTED,
        UPDATED
    }

    /// <summary>
    /// Status and Type are free strings rather than the enum above.
    /// </summary>
    public class DTOImportStatusModel
    {
        public int Id { get; set; }
        public string Status { get; set; }
        public string Type { get; set; }
    }

    public class DTOExportToolTableModel
    {
        public List<DbNcToolModel> Tools { get; set; }
        public List<DbNcFamilyModel> Families { get; set; }
        public List<DbNcShankModel> Shanks { get; set; }
    }

    /// <summary>
    /// Flag lists of the client, stored as bits: flag i is bit i.
    /// </summary>
    internal static class Bits
    {
        /// <summary>
        /// A null array gives 0. For example, true, false, true gives 1 | 4 = 5. C# masks the shift
        /// count to its low five bits, so index 31 sets the sign bit and index 32 sets bit 0 again.
        /// </summary>
        public static int ToInt(bool[] flags)
        {
            int value = 0;
            for (int i = 0; flags != null && i < flags.Length; i++)
                if (flags[i]) value |= 1 << i;
            return value;
        }

        /// <summary>
        /// Always returns exactly count entries, read from the low count bits. For example, value 5
        /// with count 3 gives true, false, true.
        /// </summary>
        public static bool[] ToFlags(int value, int count)
        {
            return Enumerable.Range(0, count).Select(i => (value & (1 << i)) != 0).ToArray();
        }
    }

    public class DTONewNcFamilyModel
    {
        public string Name { get; set; }
        public int RightSize { get; set; }
        public int LeftSize { get; set; }
        public bool[] Cooling { get; set; }

        /// <summary>
        /// The resulting entity has FamilyId 0, because only the derived class copies an id.
        /// </summary>
        public static explicit operator DbNcFamilyModel(DTONewNcFamilyModel family)
        {
            return ToDbModel(family);
        }

        protected static DbNcFamilyModel ToDbModel(DTONewNcFamilyModel family)
        {
            // Casting to byte keeps only the low 8 bits, so flags past index 7 are lost. For
            // example, nine flags with only the last one true give 256, which is stored as 0.
            return new DbNcFamilyModel
            {
                Name = family.Name,
                RightSize = family.RightSize,
                LeftSize = family.LeftSize,
                CoolingByte = (byte)Bits.ToInt(family.Cooling)
            };
        }
    }

    public class DTONcFamilyModel : DTONewNcFamilyModel
    {
        public short Id { get; set; }

        /// <summary>
        /// This direction is implicit: it reuses ToDbModel and then adds the key, so a family DTO
        /// can be passed wherever an entity is expected.
        /// </summary>
        public static implicit operator DbNcFamilyModel(DTONcFamilyModel family)
        {
            DbNcFamilyModel dbFamily = ToDbModel(family);
            dbFamily.FamilyId = family.Id;
            return dbFamily;
        }

        /// <summary>
        /// Always yields 8 flags, the width of CoolingByte, however many flags were sent.
        /// </summary>
        public static explicit operator DTONcFamilyModel(DbNcFamilyModel family)
        {
            return new DTONcFamilyModel
            {
                Id = family.FamilyId,
                Name = family.Name,
                RightSize = family.RightSize,
                LeftSize = family.LeftSize,
                Cooling = Bits.ToFlags(family.CoolingByte, 8)
            };
        }
    }

    public class DTONewNcToolModel
    {
        public short FamilyId { get; set; }
        public short? ShankId { get; set; }
        public bool[] Status { get; set; }
        public short OffsetId1 { get; set; }
        public short OffsetId2 { get; set; }
        public short OffsetId3 { get; set; }

        /// <summary>
        /// An implicit cast; ToolId stays 0, and Status packs as described in Bits.ToInt.
        /// </summary>
        public static implicit operator DbNcToolModel(DTONewNcToolModel tool)
        {
            return new DbNcToolModel
            {
                FamilyId = tool.FamilyId,
                ShankId = tool.ShankId,
                Status = Bits.ToInt(tool.Status),
                OffsetId1 = tool.OffsetId1,
                OffsetId2 = tool.OffsetId2,
                OffsetId3 = tool.OffsetId3
            };
        }
    }

    public class DTONcToolModel : DTONewNcToolModel
    {
        public short Id { get; set; }

        /// <summary>
        /// Unpacks 16 status flags, so any bits from 16 up that ToInt set are not shown.
        /// </summary>
        public static explicit operator DTONcToolModel(DbNcToolModel tool)
        {
            return new DTONcToolModel
            {
                Id = tool.ToolId,
                FamilyId = tool.FamilyId,
                ShankId = tool.ShankId,
                Status = Bits.ToFlags(tool.Status, 16),
                OffsetId1 = tool.OffsetId1,
                OffsetId2 = tool.OffsetId2,
                OffsetId3 = tool.OffsetId3
            };
        }
    }

    public class DTONewNcShankModel
    {
        public uint? Balluf { get; set; }
        public int MagazinePositionType { get; set; }

        /// <summary>
        /// In an unchecked context, a Balluf above int.MaxValue wraps when cast to int?. For
        /// example, 4294967295 is stored as -1, and DTONcShankModel's cast turns it back into the
        /// same uint. Null stays null.
        /// </summary>
        public static implicit operator DbNcShankModel(DTONewNcShankModel shank)
        {
            return new DbNcShankModel
            {
                Balluf = (int?)shank.Balluf,
                MagazinePositionType = shank.MagazinePositionType
            };
        }
    }

    public class DTONcShankModel : DTONewNcShankModel
    {
        /// <summary>
        /// MagazineId, PositionId and the two origin fields are read only from stored rows; the
        /// create cast does not carry them.
        /// </summary>
        public short Id { get; set; }
        public byte? MagazineId { get; set; }
        public int? PositionId { get; set; }
        public byte? OriginMagazineId { get; set; }
        public int? OriginPositionId { get; set; }
        public List<DTONcToolModel> ChildsTools { get; set; }
        /// <summary>
        /// Space the shank takes beside its place, from its tools' families.
        /// </summary>
        public int MaxRight { get; set; }
        public int MaxLeft { get; set; }

        /// <summary>
        /// Tools that are null give an empty ChildsTools list, and each tool goes through
        /// DTONcToolModel's cast. MaxRight and MaxLeft are left at 0 here.
        /// </summary>
        public static explicit operator DTONcShankModel(DbNcShankModel shank)
        {
            return new DTONcShankModel
            {
                Id = shank.ShankId,
                Balluf = (uint?)shank.Balluf,
                MagazinePositionType = shank.MagazinePositionType,
                MagazineId = shank.MagazineId,
                PositionId = shank.PositionId,
                OriginMagazineId = shank.OriginMagazineId,
                OriginPositionId = shank.OriginPositionId,
                ChildsTools = (shank.Tools ?? new List<DbNcToolModel>()).Select(x => (DTONcToolModel)x).ToList()
            };
        }
    }
}

namespace Step.Model.DTOModels.MachineModels
{
    public class DTONcMagazinePositionModel
    {
        public byte MagazineId { get; set; }
        public int PositionId { get; set; }
        public int Type { get; set; }
        public bool Disabled { get; set; }
        /// <summary>
        /// The shank at this place, or whose home place it is.
        /// </summary>
        public short? ShankId { get; set; }

        /// <summary>
        /// The cast does not fill ShankId, so it stays null until set.
        /// </summary>
        public static explicit operator DTONcMagazinePositionModel(DbNcMagazinePositionModel position)
        {
            return new DTONcMagazinePositionModel
            {
                MagazineId = position.MagazineId,
                PositionId = position.PositionId,
                Type = position.Type,
                Disabled = position.Disabled
            };
        }
    }
}
