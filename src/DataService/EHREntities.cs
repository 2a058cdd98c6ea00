/*
 * Opens the health-record databases through Entity Framework and finds the table behind each
 * entity type. EHREntities takes its model from the EHRModel metadata, not from the classes.
 * DbSetExtensions reads that metadata once and follows its mapping from an entity's class name to
 * the store table.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Mapping;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace EHR.DataService
{
    /// <summary>
    /// The health-record databases (EHR, PHR, HPHR: one schema), mapped by the embedded EHRModel
    /// metadata. Opened with an Entity Framework connection string (provider System.Data.SqlClient,
    /// metadata res://*/EHRModel.csdl|ssdl|msl), or with none, from the connection string named
    /// EHREntities in Web.config.
    /// </summary>
    public partial class EHREntities : DbContext
    {
        /// <summary>
        /// The name= form requires a connection string named EHREntities in the configuration.
        /// </summary>
        public EHREntities() : base("name=EHREntities") { }

        /// <summary>
        /// A plain ADO string without the metadata leads to OnModelCreating below and its
        /// exception.
        /// </summary>
        public EHREntities(string connectionString) : base(connectionString) { }

        /// <summary>
        /// Reached only when no EHRModel metadata was supplied; throwing stops a model from being
        /// built from the classes by convention.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder) => throw new UnintentionalCodeFirstException();

        /// <summary>
        /// Queries use these property names; GetTableName ignores them and reads the table from the
        /// mapping.
        /// </summary>
        public DbSet<TINH> TINHs { get; set; }
        public DbSet<QUAN_HUYEN> QUAN_HUYEN { get; set; }
        public DbSet<PHUONG_XA> PHUONG_XA { get; set; }
        public DbSet<QUOC_GIA> QUOC_GIA { get; set; }
        public DbSet<DAN_TOC> DAN_TOC { get; set; }
        public DbSet<GIOI_TINH> GIOI_TINH { get; set; }
        public DbSet<TON_GIAO> TON_GIAO { get; set; }
        public DbSet<KHUYET_TAT> KHUYET_TAT { get; set; }
        public DbSet<CSKCB> CSKCBs { get; set; }
        public DbSet<KHOA> KHOAs { get; set; }
        public DbSet<DiaDiemCachLy> DiaDiemCachLys { get; set; }
        public DbSet<DMDichVu> DMDichVus { get; set; }
        public DbSet<XETNGHIEM_KETQUA> XETNGHIEM_KETQUA { get; set; }
        public DbSet<User> Users { get; set; }
        public DbSet<PHR_ACOUNT> PHR_ACOUNT { get; set; }
        public DbSet<locator> locators { get; set; }
        public DbSet<HinhAnh> HinhAnhs { get; set; }
        public DbSet<HSSK_CN> HSSK_CN { get; set; }
        public DbSet<HSSK_BHYT> HSSK_BHYT { get; set; }
        public DbSet<HSSK_TT_LUC_SINH> HSSK_TT_LUC_SINH { get; set; }
        public DbSet<HSSK_YTSK> HSSK_YTSK { get; set; }
        public DbSet<HSSK_KTAT> HSSK_KTAT { get; set; }
        public DbSet<HSSK_PTHUAT> HSSK_PTHUAT { get; set; }
        public DbSet<HSSK_SKSS> HSSK_SKSS { get; set; }
        public DbSet<HSSK_VANDE_KHAC> HSSK_VANDE_KHAC { get; set; }
        public DbSet<HSSK_DIUNG> HSSK_DIUNG { get; set; }
        public DbSet<HSSK_DIUNG_GD> HSSK_DIUNG_GD { get; set; }
        public DbSet<HSSK_BENHTAT> HSSK_BENHTAT { get; set; }
        public DbSet<HSSK_BENHTAT_GD> HSSK_BENHTAT_GD { get; set; }
        public DbSet<HSSK_TCHUNG_UVAN> HSSK_TCHUNG_UVAN { get; set; }
        public DbSet<HSSK_TIEM_CHUNG> HSSK_TIEM_CHUNG { get; set; }
    }

    public static class DbSetExtensions
    {
        /// <summary>
        /// Built once, on first use, from the three EHRModel resources; Lazy lets only one thread
        /// build it.
        /// </summary>
        private static readonly Lazy<MetadataWorkspace> model = new Lazy<MetadataWorkspace>(() =>
            new MetadataWorkspace(new[] { "res://*/EHRModel.csdl", "res://*/EHRModel.ssdl", "res://*/EHRModel.msl" }, new[] { typeof(EHREntities).Assembly }));

        /// <summary>The table of an entity set, as [schema].[table], read from the EHRModel mapping.</summary>
        public static string GetTableName<T>(this DbSet<T> set) where T : class => GetTableName(typeof(T));

        /// <summary>The table of an entity type, as [schema].[table].</summary>
        public static string GetTableName(Type entityType)
        {
            // Each Single throws unless exactly one item matches: one container, one set whose
            // type has this class name (namespace ignored), one type mapping and one fragment.
            var table = model.Value.GetItems<EntityContainerMapping>(DataSpace.CSSpace).Single().EntitySetMappings
                .Single(s => s.EntitySet.ElementType.Name == entityType.Name)
                .EntityTypeMappings.Single().Fragments.Single().StoreEntitySet;
            // Table is null when the mapping names none, so the set's name stands in: schema dbo,
            // no Table and name TINH give [dbo].[TINH].
            return "[" + table.Schema + "].[" + (table.Table ?? table.Name) + "]";
        }
    }
}
