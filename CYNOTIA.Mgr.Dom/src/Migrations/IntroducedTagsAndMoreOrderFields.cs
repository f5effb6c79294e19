/*
 * Declares a partial Entity Framework Core migration class with an empty public parameterless
 * constructor.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    public partial class IntroducedTagsAndMoreOrderFields : Migration
    {
        public IntroducedTagsAndMoreOrderFields()
        {
        }
    }
}
