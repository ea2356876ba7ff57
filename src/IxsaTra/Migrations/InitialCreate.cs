/*
 * Defines the SQLite schema for the call history. Up creates one table with an autoincrementing
 * integer key and three text columns, and Down drops that table. Each column is named like a
 * callEntry property, and each is NOT NULL.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace IxsaTra.Migrations
{
    /// <summary>
    /// Creates the callEntries table that CallHistory.callEntries maps to.
    /// </summary>
    [DbContext(typeof(CallHistory))]
    [Migration("20260801000000_InitialCreate")]
    public class InitialCreate : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The DateTime is stored as TEXT. The name and number columns refuse null, in line
            // with callEntry initialising both strings to empty.
            migrationBuilder.CreateTable(
                name: "callEntries",
                columns: table => new
                {
                    id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    name = table.Column<string>(type: "TEXT", nullable: false),
                    number = table.Column<string>(type: "TEXT", nullable: false),
                    time = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_callEntries", x => x.id));
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also deletes every stored call.
            migrationBuilder.DropTable(name: "callEntries");
        }
    }
}
