using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using System.Text.Json;
using CYNOTIA.Mgr.Dom.Entities.Migration;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    partial class LeftoverOrderUpdates
    {
    }
}
