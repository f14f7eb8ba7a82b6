/*
 * Builds the local SQLite schema from nothing: eleven tables, each keyed by one column, plus one
 * foreign key and its index. Up creates LocalizedStaticStrings before LocalizedStaticStringValues
 * because the latter's foreign key names it. Down drops those two in the reverse order. The other
 * tables have no links between them, so their order does not matter. The DbContext attribute binds
 * the migration to MobileDbContext.
 */
using LeadershipOIApp.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace LeadershipOIApp.Data.Migrations
{
    /// <summary>
    /// Creates the tables of MobileDbContextModelSnapshot on a new device.
    /// </summary>
    [DbContext(typeof(MobileDbContext))]
    [Migration("20210301000000_InitialCreate")]
    public partial class InitialCreate : Migration
    {
        /// <summary>
        /// Each CreateTable gives every column its SQLite storage type: long, int and bool all map
        /// to INTEGER, strings map to TEXT, and nullable false becomes NOT NULL.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A reference list with a numeric Id key; ISO2 is nullable and has no unique
            // constraint, so two rows may share a code or have none.
            migrationBuilder.CreateTable(
                name: "Countries",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    ISO2 = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Countries", x => x.Id);
                });

            // Keyed by the list's name string, so each reference list has at most one stored
            // version row.
            migrationBuilder.CreateTable(
                name: "EntityVersions",
                columns: table => new
                {
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Version = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EntityVersions", x => x.Name);
                });

            // Languages, LinesOfBusiness and Regions have the same shape as Countries: a numeric
            // key plus nullable text columns.
            migrationBuilder.CreateTable(
                name: "Languages",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false),
                    Locale = table.Column<string>(type: "TEXT", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Languages", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "LinesOfBusiness",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false),
                    Code = table.Column<string>(type: "TEXT", nullable: true),
                    Description = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LinesOfBusiness", x => x.Id);
                });

            // GroupId is a required number but has no foreign key, so nothing in the database
            // checks what it points at.
            migrationBuilder.CreateTable(
                name: "LocalizedStaticStrings",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    GroupId = table.Column<long>(type: "INTEGER", nullable: false),
                    Key = table.Column<string>(type: "TEXT", nullable: true),
                    Type = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocalizedStaticStrings", x => x.Id);
                });

            // Device settings keyed by Name, the key that db.LocalSettings.Find(name) looks up, as
            // NetworkAvailabilityHelpers does for the WiFi-only flag.
            migrationBuilder.CreateTable(
                name: "LocalSettings",
                columns: table => new
                {
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Value = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocalSettings", x => x.Name);
                });

            migrationBuilder.CreateTable(
                name: "Regions",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    RegionId = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Regions", x => x.Id);
                });

            // Each site type is one required JSON text per int Id rather than separate columns, so
            // its fields cannot be filtered in SQL.
            migrationBuilder.CreateTable(
                name: "SiteTypes",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    JsonContent = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SiteTypes", x => x.Id);
                });

            // Keyed by Login, so there is one profile row per user; every other column, the id
            // columns included, is nullable text.
            migrationBuilder.CreateTable(
                name: "UserProfiles",
                columns: table => new
                {
                    Login = table.Column<string>(type: "TEXT", nullable: false),
                    CountryRegistrationId = table.Column<string>(type: "TEXT", nullable: true),
                    CountryVisitIds = table.Column<string>(type: "TEXT", nullable: true),
                    Email = table.Column<string>(type: "TEXT", nullable: true),
                    JobTitle = table.Column<string>(type: "TEXT", nullable: true),
                    LineOfBusinessId = table.Column<string>(type: "TEXT", nullable: true),
                    ManagerEmail = table.Column<string>(type: "TEXT", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    PreferredLocale = table.Column<string>(type: "TEXT", nullable: true),
                    RegionId = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserProfiles", x => x.Login);
                });

            // A visit's body is required JSON text under a text Id key. IsDirty is stored as
            // INTEGER 0 or 1. RemoteId and Status are required integers. Owner is required and is
            // what per-user reads filter on, as LoggingHelpers does with Owner == UserName.
            migrationBuilder.CreateTable(
                name: "Visits",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    IsDirty = table.Column<bool>(type: "INTEGER", nullable: false),
                    JsonContent = table.Column<string>(type: "TEXT", nullable: false),
                    Owner = table.Column<string>(type: "TEXT", nullable: false),
                    RemoteId = table.Column<int>(type: "INTEGER", nullable: false),
                    Status = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Visits", x => x.Id);
                });

            // Created last, so the table its foreign key points at already exists.
            migrationBuilder.CreateTable(
                name: "LocalizedStaticStringValues",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false),
                    AutoText = table.Column<string>(type: "TEXT", nullable: true),
                    LocaleCode = table.Column<string>(type: "TEXT", nullable: true),
                    ManualText = table.Column<string>(type: "TEXT", nullable: true),
                    StringId = table.Column<long>(type: "INTEGER", nullable: false),
                    Value = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocalizedStaticStringValues", x => x.Id);
                    // Cascade delete: removing a LocalizedStaticStrings row removes all of its
                    // values in this table.
                    table.ForeignKey(
                        name: "FK_LocalizedStaticStringValues_LocalizedStaticStrings_StringId",
                        column: x => x.StringId,
                        principalTable: "LocalizedStaticStrings",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexes the foreign key column, so finding the values of one string, and the
            // cascade, need not scan the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_LocalizedStaticStringValues_StringId",
                table: "LocalizedStaticStringValues",
                column: "StringId");
        }

        /// <summary>
        /// Drops every table Up created; only the relative order of the two linked tables matters.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Countries");

            migrationBuilder.DropTable(
                name: "EntityVersions");

            migrationBuilder.DropTable(
                name: "Languages");

            migrationBuilder.DropTable(
                name: "LinesOfBusiness");

            // The values table goes before LocalizedStaticStrings, the table its foreign key
            // references, which reverses the order used in Up.
            migrationBuilder.DropTable(
                name: "LocalizedStaticStringValues");

            migrationBuilder.DropTable(
                name: "LocalSettings");

            migrationBuilder.DropTable(
                name: "Regions");

            migrationBuilder.DropTable(
                name: "SiteTypes");

            migrationBuilder.DropTable(
                name: "UserProfiles");

            migrationBuilder.DropTable(
                name: "Visits");

            // Dropped last, once nothing references it any more.
            migrationBuilder.DropTable(
                name: "LocalizedStaticStrings");
        }
    }
}
