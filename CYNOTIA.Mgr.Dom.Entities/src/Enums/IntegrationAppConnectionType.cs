/*
 * Integration app kinds grouped in ranges; each range starts at an explicit value and counts up
 * implicitly, so the first range runs 0 to 2.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum IntegrationAppConnectionType
{
    // Native / unkeyed - 0-99
    WarehouseOS,

    // WMS Partners
    ShipHero,
    Extensiv,

    // ERP / Accounting - 100-199
    Acumatica = 100,
    NetSuite,
    QuickBooks,
    Salesforce,
    Brightpearl,

    /// <summary>
    /// No explicit value, so this continues the 100 range: it is 105 and the next member is 106.
    /// </summary>
    FishBowl,
    Xorosoft,

    // E-Commerce Platforms - 200-299
    Shopify = 200,
    BigCommerce,
    Magento,
    WooCommerce,
    Zoey,

    // Marketplaces - 300-399
    Amazon = 300,
    Ebay,
    Etsy,
    Walmart,
    Target,
    Wayfair,
    TikTok,
    Faire,

    // Shipping Carriers - 400-499
    FedEx = 400,
    Ups,
    Usps,
    DhlExpress,
    DhlEcommerce,
    CanadaPost,
    Maersk,

    // Shipping Aggregators / Multi-carrier - 500-599
    ShipStation = 500,
    /// <summary>
    /// This range runs on from 500 to 512.
    /// </summary>
    ShipHawk,
    ShipRush,
    EHub,
    ShipNerd,
    SmartShyp,
    ShipCaddie,
    Veeqo,
    Vesyl,
    PackLink,
    BukuShipping,
    AfterShip,
    ShipEngine,

    // Returns - 600-699
    Loop = 600,
    Redo,
    ReturnRabbit,
    ReverseLogix,
    Optoro,

    // Wholesale / B2B / Marketplace - 700-799
    Brandboom = 700,
    NuOrder,
    SpsCommerce,

    // Inventory Management - 800-899
    InventoryPlanner = 800,

    // MLM / Direct Sales - 900-999
    DirectScale = 900,
    Exigo,
    PartyPlanSolutions,

    // Cross-border / Localization - 1000-1099
    Rithum = 1000,
    GlobalE,

    /// <summary>
    /// Starts its own range at 1100; the next two members sit at 1200 and 1201.
    /// </summary>
    ApparelMagic = 1100,

    GlobalAccess = 1200,

    Teamup
}
