/*
 * Import shape for one order: identifiers, customer contact and address, totals, status and dates,
 * batch, cart and pick placement, shipping and integration fields, custom fields, and the detail
 * lines. Three nullable dates carry XmlElement nullability, and three members carry Required. The
 * constructor sets non-zero defaults, which binding keeps when a field is absent.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete]
public class LegacyImportOrderHeader
{
    /// <summary>
    /// Starts with an empty detail list, Sequence 10 and OrderStatus Available, so a payload that
    /// omits these yields an available order with sequence 10; every string stays null until set.
    /// </summary>
    public LegacyImportOrderHeader()
    {
        OrderDetails = new List<LegacyImportOrderDetail>();
        Sequence = 10;
        OrderStatus = LegacyImportOrderStatus.Available;
    }

    public int Id { get; set; }

    /// <summary>
    /// Required rejects a null, empty or whitespace order number by default.
    /// </summary>
    [Required]
    public string OrderNumber { get; set; }
    public int Sequence { get; set; }
    public string StopNumber { get; set; }
    public string BOLNumber { get; set; }
    public string ProNumber { get; set; }
    public string CustomerName { get; set; }
    public string CustomerNumber { get; set; }
    public string Addressee { get; set; }
    public string Company { get; set; }
    public string PhoneNumber { get; set; }
    public string Email { get; set; }
    public string CustomerAddress { get; set; }
    public string CustomerAddress2 { get; set; }
    public string CustomerAddress3 { get; set; }
    public string CustomerCity { get; set; }
    public string CustomerState { get; set; }
    public string CustomerZip { get; set; }
    public string CustomerCountry { get; set; }
    /// <summary>
    /// Totals are decimals that default to 0 when absent.
    /// </summary>
    public decimal TotalValue { get; set; }
    public decimal TotalTax { get; set; }

    /// <summary>
    /// OrderStatus is a non-nullable enum, so Required always passes, and with no input it keeps
    /// Available from the constructor.
    /// </summary>
    [Required]
    public LegacyImportOrderStatus OrderStatus { get; set; }

    /// <summary>
    /// IsNullable = true makes XmlSerializer write a null date as an element marked xsi:nil rather
    /// than leaving the element out.
    /// </summary>
    [XmlElement(IsNullable = true)]
    public DateTime? CreateDateTime { get; set; }

    [XmlElement(IsNullable = true)]
    public DateTime? ShipDateTime { get; set; }
    public string Notes { get; set; }
    public string VendorName { get; set; }

    public string BatchName { get; set; }

    public string CompartmentName { get; set; }

    public string CartTypeName { get; set; }
    /// <summary>
    /// BatchSequence has no constructor default, so it is 0 unless set, unlike Sequence.
    /// </summary>
    public int BatchSequence { get; set; }
    public string PickZoneName { get; set; }
    public string PickAreaName { get; set; }
    public LegacyImportOrderPickMethod PickMethod { get; set; }
    public bool DoAllocateNow { get; set; }
    public string ShipMethod { get; set; }
    public string ShippingCarrier { get; set; }
    public string CustomField1 { get; set; }
    public string CustomField2 { get; set; }
    public string CustomField3 { get; set; }
    public string CustomField4 { get; set; }

    [XmlElement(IsNullable = true)]
    public DateTime? CustomField5 { get; set; }
    public string ECommerceShop { get; set; }
    public string SystemDefinedField { get; set; }
    public string Barcode { get; set; }
    public bool UseLIFO { get; set; }
    public bool IsVerified { get; set; }
    public bool IsPacked { get; set; }
    public string ExternalId { get; set; }
    public bool CaseConvert { get; set; }
    public bool AllowCaseToEachConversion { get; set; }
    public DateTime? ShippedDateTime { get; set; }
    public BoxConfig BoxConfig { get; set; }
    public BoxType PackageType { get; set; }
    public decimal TotalShippingCost { get; set; }
    public string CustomerPoNumber { get; set; }
    public LegacyShipmentType ShipmentType { get; set; }
    public ShippingAddressValidationStatus AddressValidationStatus { get; set; }
    public string AddressValidationMessage { get; set; }
    public string ShippingService { get; set; }
    public bool SignatureRequired { get; set; }
    public bool ResidentialAddress { get; set; }
    public bool RequireHazardousShipping { get; set; }
    public string ShippingNotes { get; set; }
    public string GiftMessage { get; set; }
    public string IntegrationStatus { get; set; }
    public string IntegrationMessage { get; set; }
    public string IntegrationJsonBlob { get; set; }
    public string InternalNotes { get; set; }
    public string SalesChannel { get; set; }
    public string ExternalShippingId { get; set; }
    public string ExternalFulfillmentId { get; set; }
    public string ShippingSystem { get; set; }
    public string HostSystem { get; set; }

    /// <summary>
    /// Required rejects only a null list, so an empty list passes, and the constructor supplies
    /// one.
    /// </summary>
    [Required]
    public List<LegacyImportOrderDetail> OrderDetails { get; set; }
    public string Client { get; set; }
}
