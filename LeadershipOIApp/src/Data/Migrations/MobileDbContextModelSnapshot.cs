/*
 * Records the Entity Framework Core model that the mobile database migrations are built against:
 * each entity's columns, keys and tables, and the one relationship between localized strings and
 * their values. EF Core compares this snapshot with the current model when a new migration is
 * added. Every column uses TEXT or INTEGER, and long, int and bool properties all map to INTEGER.
 */
using LeadershipOIApp;
using LeadershipOIApp.Data;
using LeadershipOIApp.Data.Migrations;
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace LeadershipOIApp.Data.Migrations
{
    [DbContext(typeof(MobileDbContext))]
    partial class MobileDbContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "5.0.3");

            // Entities are named by full type name strings, so a renamed or moved model class
            // appears to the next added migration as a different entity.
            modelBuilder.Entity("LeadershipOIApp.CountryModel", b =>
                {
                    // Countries are keyed by a long Id stored as INTEGER.
                    b.Property<long>("Id")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Description")
                        .HasColumnType("TEXT");

                    b.Property<string>("ISO2")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("Countries");
                });

            modelBuilder.Entity("LeadershipOIApp.Data.AppSetting", b =>
                {
                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<string>("Value")
                        .HasColumnType("TEXT");

                    // Local settings are keyed by their Name text, so each setting name has at
                    // most one row.
                    b.HasKey("Name");

                    b.ToTable("LocalSettings");
                });

            modelBuilder.Entity("LeadershipOIApp.Data.EntityVersion", b =>
                {
                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<string>("Version")
                        .HasColumnType("TEXT");

                    // Entity versions are also keyed by Name, so each name holds at most one
                    // version.
                    b.HasKey("Name");

                    b.ToTable("EntityVersions");
                });

            modelBuilder.Entity("LeadershipOIApp.L10NStringModel", b =>
                {
                    b.Property<long>("Id")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Description")
                        .HasColumnType("TEXT");

                    // GroupId is a plain column, and no relationship is configured for it.
                    b.Property<long>("GroupId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Key")
                        .HasColumnType("TEXT");

                    b.Property<string>("Type")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("LocalizedStaticStrings");
                });

            modelBuilder.Entity("LeadershipOIApp.L10NStringValueModel", b =>
                {
                    b.Property<long>("Id")
                        .HasColumnType("INTEGER");

                    b.Property<string>("AutoText")
                        .HasColumnType("TEXT");

                    b.Property<string>("LocaleCode")
                        .HasColumnType("TEXT");

                    b.Property<string>("ManualText")
                        .HasColumnType("TEXT");

                    // StringId links each value row to its localized string and is indexed so the
                    // values of one string can be looked up.
                    b.Property<long>("StringId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Value")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("StringId");

                    b.ToTable("LocalizedStaticStringValues");
                });

            modelBuilder.Entity("LeadershipOIApp.LanguageModel", b =>
                {
                    b.Property<long>("Id")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Locale")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("Languages");
                });

            modelBuilder.Entity("LeadershipOIApp.LineOfBusinessModel", b =>
                {
                    b.Property<long>("Id")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Code")
                        .HasColumnType("TEXT");

                    b.Property<string>("Description")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("LinesOfBusiness");
                });

            // Profiles are keyed by Login text.
            modelBuilder.Entity("LeadershipOIApp.ProfileModel", b =>
                {
                    b.Property<string>("Login")
                        .HasColumnType("TEXT");

                    b.Property<string>("CountryRegistrationId")
                        .HasColumnType("TEXT");

                    // CountryVisitIds and the other Id columns of the profile are plain TEXT, and
                    // none of them has a foreign key.
                    b.Property<string>("CountryVisitIds")
                        .HasColumnType("TEXT");

                    b.Property<string>("Email")
                        .HasColumnType("TEXT");

                    b.Property<string>("JobTitle")
                        .HasColumnType("TEXT");

                    b.Property<string>("LineOfBusinessId")
                        .HasColumnType("TEXT");

                    b.Property<string>("ManagerEmail")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<string>("PreferredLocale")
                        .HasColumnType("TEXT");

                    b.Property<string>("RegionId")
                        .HasColumnType("TEXT");

                    b.HasKey("Login");

                    b.ToTable("UserProfiles");
                });

            modelBuilder.Entity("LeadershipOIApp.SiteTypeWrapper", b =>
                {
                    // Site types use an int key and keep their whole content in a required JSON
                    // text column.
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER");

                    b.Property<string>("JsonContent")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("SiteTypes");
                });

            modelBuilder.Entity("LeadershipOIApp.WebServices.Models.RegionModel", b =>
                {
                    b.Property<long>("Id")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Description")
                        .HasColumnType("TEXT");

                    b.Property<string>("RegionId")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("Regions");
                });

            modelBuilder.Entity("LeadershipOIApp.WebServices.Models.VisitWrapper", b =>
                {
                    // Visits are keyed by a string Id that is separate from the int RemoteId.
                    b.Property<string>("Id")
                        .HasColumnType("TEXT");

                    // The IsDirty bool is stored as an INTEGER 0 or 1.
                    b.Property<bool>("IsDirty")
                        .HasColumnType("INTEGER");

                    // JsonContent and Owner are both required, so a visit row cannot be saved with
                    // either one null.
                    b.Property<string>("JsonContent")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("Owner")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("RemoteId")
                        .HasColumnType("INTEGER");

                    // Status is stored as its int value.
                    b.Property<int>("Status")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.ToTable("Visits");
                });

            // This second Entity call names the type already configured above, so it adds the
            // relationship to that entity and does not create a new one.
            modelBuilder.Entity("LeadershipOIApp.L10NStringValueModel", b =>
                {
                    // The null means the value side has no navigation back to its string. Deleting
                    // a localized string also deletes its values, and every value must have a
                    // StringId.
                    b.HasOne("LeadershipOIApp.L10NStringModel", null)
                        .WithMany("StringValues")
                        .HasForeignKey("StringId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("LeadershipOIApp.L10NStringModel", b =>
                {
                    // The values of a localized string are reached through its StringValues
                    // collection.
                    b.Navigation("StringValues");
                });
#pragma warning restore 612, 618
        }
    }
}
