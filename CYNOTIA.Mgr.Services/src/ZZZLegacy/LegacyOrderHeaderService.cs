/*
 * Imports one legacy order. It checks the header and detail lines against app settings and
 * existing rows, then builds ShippingInfo, OrderHeader and OrderDetail entities, finding or
 * creating the box configs, cart types, batches, zones, areas, items, aliases, kits and locations
 * they refer to. In customer-portal mode the client's prefix and delimiter are put in front of
 * order and item numbers, while the number as sent is kept as ClientOrderNumber. Failures in item
 * and alias handling pass the collected createdObjects to RemoveChangesAsync before returning an
 * error. After the final save, eaches may be converted to cases, a HistoryLog row records line and
 * unit counts, and the optional host trigger gets the new order Id.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

public partial class LegacyOrderHeaderService : ILegacyOrderHeaderService
{
    /// <summary>
    /// Returns a LegacyImportResponse instead of throwing for every rejection; ErrorCode 0 with
    /// "Success" is the only success result, ErrorCode 2 marks a duplicate order number, and the
    /// other failures use ErrorCode 1 or the Error/Duplicate helpers. orderCreateHostTrigger may be
    /// null, in which case no host callback happens.
    /// </summary>
    public async Task<LegacyImportResponse> UploadOrderAsync(LegacyImportOrderHeader data, Func<int, Task>? orderCreateHostTrigger)
    {
        if (data == null)
        {
            return LegacyImportResponse.Error("Passed null data");
        }

        Client? client = null;
        string? clientItemAlias = null;

        // Collects entities added during the import that are not yet committed, or were committed
        // by intermediate saves, so the failure paths can hand them to RemoveChangesAsync in one
        // object.
        LegacyCreatedObjects createdObjects = new LegacyCreatedObjects();
        OrderHeader? orderHead = null;
        String duplicateError = String.Empty;

        string? orderNumber = data.Barcode;
        // Keeps the order number as sent, before any client prefix is added; it later becomes
        // ClientOrderNumber on the header.
        var orderHeadNumberCache = data.OrderNumber;

        var appSettings = await _appSettingsService.GetSettingsAsync();

        // In portal mode every order must name an existing client, because the client's prefix
        // becomes part of the stored order number and item numbers.
        if (appSettings.CustomerPortal)
        {
            if (string.IsNullOrEmpty(data.Client))
            {
                return new LegacyImportResponse { ErrorCode = 1, Message = "Client is required" };
            }
            // ClientName is compared after ToUpper on both sides, so "acme" and "ACME" find the
            // same client.
            client = await _db.Clients.FirstOrDefaultAsync(c => c.ClientName.ToUpper() == data.Client.ToUpper()).ConfigureAwait(false);
            if (client == null)
            {
                return LegacyImportResponse.Error("Client not found.");
            }
            // Rewrites data.OrderNumber in place, so every later use (duplicate check, header,
            // barcode fallback, history log) sees the prefixed form. For example, prefix "AB", a
            // delimiter of "-" and order "1001" give "AB-1001".
            data.OrderNumber = client.Prefix + appSettings.ClientDeliminator + data.OrderNumber;
        }

        var orderNumberCache = data.OrderNumber;

        // Runs before any entity is added, so a duplicate order number is rejected without writing
        // anything; the comparison uses the prefixed number in portal mode.
        if (await _db.OrderHeaders.AnyAsync(oh => oh.OrderNumber == data.OrderNumber))
        {
            return new LegacyImportResponse { ErrorCode = 2, Message = "Duplicate - Order:" + data.OrderNumber };
        }

        // An order with no detail lines is rejected; the checks below rely on at least one line
        // existing (First() at the line-number check).
        if (!data.OrderDetails.Any())
        {
            return LegacyImportResponse.Error("No order lines in order");
        }

        if (data.OrderDetails.Any(d => d.Quantity <= 0))
        {
            return new LegacyImportResponse() { ErrorCode = 1, Message = "One or more invalid detail lines: Zero or Negative Quantity" };
        }

        if (data.OrderDetails.Any(d => string.IsNullOrEmpty(d.ItemNumber)))
        {
            return new LegacyImportResponse() { ErrorCode = 1, Message = "One or more invalid detail lines: No Item Number" };
        }

        // Case lines are only allowed when the MultipleUOM setting is on.
        if (!appSettings.MultipleUOM)
        {
            if (data.OrderDetails.Any(d => d.UOM == UOM.Case))
            {
                return new LegacyImportResponse() { ErrorCode = 1, Message = "System not configured for cases." };
            }
        }

        // Line numbers are all or nothing: if every line has one they are validated, if only some
        // do the order is rejected, and if none do they are numbered here.
        if (data.OrderDetails.All(d => d.LineNumber != null))
        {
            // Zero is rejected; negative numbers are not tested here.
            if (data.OrderDetails.Any(d => d.LineNumber == 0))
            {
                return new LegacyImportResponse() { ErrorCode = 1, Message = "Line numbers need to be greater than 0" };
            }

            var tmp = data.OrderDetails.First();

            // The duplicate scan only runs when every line carries the same number as the first
            // line. Inside it, a repeated number with the same item number is rejected, while a
            // repeated number with a different item number is skipped; for example lines
            // (1,"A"),(1,"B") pass and (1,"A"),(1,"A") fail.
            if (data.OrderDetails.All(d => d.LineNumber == tmp.LineNumber))
            {
                var lineChecker = new Dictionary<int,string>();

                foreach (var od in data.OrderDetails)
                {
                    if (lineChecker.ContainsKey(od.LineNumber!.Value))
                    {
                        if (lineChecker[od.LineNumber!.Value] != od.ItemNumber)
                            continue;

                        return new LegacyImportResponse() { ErrorCode = 1, Message = "Line numbers need to be unique per item." };
                    }

                    lineChecker.Add(od.LineNumber!.Value, od.ItemNumber);
                }
            }
        }
        else if (data.OrderDetails.Any(d => d.LineNumber != null))
        {
            return new LegacyImportResponse() { ErrorCode = 1, Message = "Line numbers are required on all lines if supplied on any line. Line numbers need to be unique per item." };
        }
        else
        {
            // With no numbers supplied, lines are numbered 1, 2, 3... in the order received, which
            // is why LineNumber!.Value is safe in the detail loop below.
            var lineCounter = 1;
            foreach (var od in data.OrderDetails)
            {
                od.LineNumber = lineCounter;
                lineCounter++;
            }
        }

        int? integrationStatus = null;

        if (!string.IsNullOrEmpty(data.IntegrationStatus))
        {
            // Projecting to int? makes FirstOrDefaultAsync return null rather than 0 when no
            // status has that name, so an unknown name leaves the shipping row without an
            // integration status.
            integrationStatus = await _db.IntegrationStatuses.Where(s => s.Name == data.IntegrationStatus).Select(s => (int?)s.Id).FirstOrDefaultAsync().ConfigureAwait(false);
        }

        // Copies the shipping, address, value and integration fields one to one from the import;
        // only the integration status and box config are looked up.
        var shippingInfo = new ShippingInfo()
        {
            ShipmentType = data.ShipmentType,
            AddressValidationStatus = data.AddressValidationStatus,
            AddressValidationMessage = data.AddressValidationMessage,
            ShippingService = data.ShippingService,
            SignatureRequired = data.SignatureRequired,
            ResidentialAddress = data.ResidentialAddress,
            RequireHazardousShipping = data.RequireHazardousShipping,
            StopNumber = data.StopNumber,
            BOLNumber = data.BOLNumber,
            ProNumber = data.ProNumber,
            Addressee = data.Addressee,
            Street1 = data.CustomerAddress,
            Street2 = data.CustomerAddress2,
            Street3 = data.CustomerAddress3,
            City = data.CustomerCity,
            State = data.CustomerState,
            PostalCode = data.CustomerZip,
            Country = data.CustomerCountry,
            ShipMethod = data.ShipMethod,
            ShippingCarrier = data.ShippingCarrier,
            Email = data.Email,
            Phone = data.PhoneNumber,
            Company = data.Company,
            TotalTax = data.TotalTax,
            TotalValue = data.TotalValue,
            TotalShippingCost = data.TotalShippingCost,
            CustomerPoNumber = data.CustomerPoNumber,
            ShippingNotes = data.ShippingNotes,
            GiftMessage = data.GiftMessage,
            IntegrationStatusId = integrationStatus,
            IntegrationMessage = data.IntegrationMessage,
            IntegrationJsonBlob = data.IntegrationJsonBlob,
            ExternalShippingId = data.ExternalShippingId,
            ExternalFulfillmentId = data.ExternalFulfillmentId,
            ShippingSystem = data.ShippingSystem
        };

        var boxname = data?.BoxConfig?.Name ?? string.Empty;
        if (!string.IsNullOrEmpty(data?.BoxConfig?.Name))
        {
            // Looks up the box config by exact name without tracking; when none exists, one is
            // built from the import's box fields and saved at once so its Id can be assigned.
            var boxConfig =
                await _db.BoxConfigs.AsNoTracking().Where(b => b.Name == boxname).FirstOrDefaultAsync().ConfigureAwait(false);

            if (boxConfig is null)
            {
                boxConfig = new BoxConfig()
                {
                    Name = data.BoxConfig.Name,
                    BoxType = data.BoxConfig.BoxType,
                    BoxCode = data.BoxConfig.BoxCode,
                    Height = data.BoxConfig.Height,
                    Width = data.BoxConfig.Width,
                    Length = data.BoxConfig.Length,
                    BoxWeight = data.BoxConfig.BoxWeight,
                    Upc = data.BoxConfig.Upc
                };
                _db.BoxConfigs.Add(boxConfig);
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }

            // Only the foreign key is stored on the shipping row; the BoxConfig entity itself is
            // not attached to it.
            shippingInfo.BoxConfigId = boxConfig.Id;
            boxConfig = null;
        }

        // The shipping row is committed here, before the header exists, so the shippingInfo.Id
        // copied into ShippingInfoId below is the saved key.
        _db.ShippingInfos.Add(shippingInfo);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // PickMethod and OrderStatus arrive as numbers and are cast directly to the enums. Barcode
        // falls back to the (possibly prefixed) order number when none is sent, and
        // ClientOrderNumber keeps the unprefixed number.
        orderHead = new OrderHeader
        {
            CompletedDateTime = null,
            OrderNumber = data.OrderNumber,
            CustomerName = data.CustomerName,
            Sequence = data.Sequence,
            CustomerNumber = data.CustomerNumber,
            ShipByDateTime = data.ShipDateTime,
            ShippedDateTime = data.ShippedDateTime,
            Notes = data.Notes,
            PickZoneName = data.PickZoneName,
            OrderPickMethod = (OrderPickMethod)data.PickMethod,
            OrderStatus = (LegacyOrderStatus)data.OrderStatus,
            UseLIFO = data.UseLIFO,
            ExternalId = data.ExternalId,
            ECommerceShop = data.ECommerceShop,
            SystemDefinedField = data.SystemDefinedField,
            CustomField1 = data.CustomField1,
            CustomField2 = data.CustomField2,
            CustomField3 = data.CustomField3,
            CustomField4 = data.CustomField4,
            CustomField5 = data.CustomField5,
            CanConvertToEaches = data.AllowCaseToEachConversion,
            Barcode = string.IsNullOrEmpty(data.Barcode) ? data.OrderNumber : data.Barcode,
            DateTimeRecordEntered = DateTime.UtcNow,
            VendorName = data.VendorName,
            ClientOrderNumber = orderHeadNumberCache,
            Client = client,
            ClientId = client?.Id,
            ShippingInfo = shippingInfo,
            ShippingInfoId = shippingInfo.Id,
            InternalNotes = data.InternalNotes,
            SalesChannel = data.SalesChannel,
            HostSystem = data.HostSystem
        };

        if (data.CreateDateTime != null)
        {
            // 1753-01-01 is the earliest creation date the import accepts; an absent
            // CreateDateTime defaults to the current UTC time.
            if (data.CreateDateTime < new DateTime(1753, 1, 1))
            {
                return LegacyImportResponse.Error("CreateDateTime is out of range.  Needs to be >= than 1753-01-01");
            }

            orderHead.CreateDateTime = data.CreateDateTime ?? DateTime.UtcNow;
        }
        else
        {
            orderHead.CreateDateTime = DateTime.UtcNow;
        }

        // A missing ship-by date defaults to the creation date, so the range check below applies
        // to either the supplied ship date or the creation date.
        if (orderHead.ShipByDateTime == null)
        {
            orderHead.ShipByDateTime = orderHead.CreateDateTime;
        }

        if (orderHead.ShipByDateTime != null)
        {
            if (orderHead.ShipByDateTime < new DateTime(1753, 1, 1))
            {
                return LegacyImportResponse.Error("ShipDateTime is out of range.  Needs to be >= than 1753-01-01");
            }
        }

        // SinglePickOnly orders are rejected if any of batch, compartment or cart type is named,
        // before those names are looked up.
        if (orderHead.OrderPickMethod == OrderPickMethod.SinglePickOnly)
        {
            //Orders with this type cannot have a batch name or a cart type or compartment.
            if (!string.IsNullOrEmpty(data.BatchName) || !string.IsNullOrEmpty(data.CompartmentName) || !string.IsNullOrEmpty(data.CartTypeName))
            {
                return LegacyImportResponse.Error("Cannot include Batch, Compartment or Cart Type if PickMethod is SinglePickOnly");
            }
        }

        if (!string.IsNullOrEmpty(data.CartTypeName))
        {
            // Compartments are loaded with the cart type so the compartment lookup below can
            // search them in memory.
            var ct = await _db.CartTypes.Include(ct => ct.CartCompartments).FirstOrDefaultAsync(c => c.Name == data.CartTypeName).ConfigureAwait(false);

            if (ct == null)
            {
                return LegacyImportResponse.Error("CartType [{0}] doesn't exist", data.CartTypeName);
            }

            // A cart type named "packone", in any casing, exists but cannot be chosen by an
            // import.
            if (ct.Name.ToLower() == "packone")
            {
                return LegacyImportResponse.Error("CartType [{0}] is not available through the api.",
                    data.CartTypeName);
            }

            orderHead.CartTypeId = ct.Id;
            orderHead.CartType = ct;
        }

        // A compartment only makes sense inside a cart type, so it is rejected when no cart type
        // was resolved above.
        if (!string.IsNullOrEmpty(data.CompartmentName))
        {
            if (orderHead.CartTypeId == null)
            {
                return LegacyImportResponse.Error("Compartment [{0}] cannot be passed without a valid CartType", data.CompartmentName);
            }

            // The compartment is matched first by exact name within the chosen cart type's
            // compartments.
            var compartment = orderHead.CartType.CartCompartments.FirstOrDefault(c => c.CompartmentName == data.CompartmentName);

            //If they stored sequence in name, try and find that column
            if (compartment == null)
            {
                try
                {
                    // When the name finds no match, it is read as a sequence number; for example
                    // "3" selects the compartment with Sequence 3. A non-numeric name throws in
                    // int.Parse and ends in the same not-found error.
                    int seq = int.Parse(data.CompartmentName);

                    compartment = orderHead.CartType.CartCompartments.FirstOrDefault(c => c.Sequence == seq);
                    if (compartment == null)
                    {
                        return LegacyImportResponse.Error("Compartment [{0}] doesn't exist in CartType [{1}]", data.CompartmentName, data.CartTypeName);
                    }
                }
                catch (Exception)
                {
                    return LegacyImportResponse.Error("Compartment [{0}] doesn't exist in CartType [{1}]", data.CompartmentName, data.CartTypeName);
                }
            }

            orderHead.CartCompartmentId = compartment.Id;
        }

        // A batch needs both a cart type and a compartment to have been resolved above.
        if (!string.IsNullOrEmpty(data.BatchName))
        {
            if (orderHead.CartTypeId == null || orderHead.CartCompartmentId == null)
            {
                return LegacyImportResponse.Error("Batch [{0}] cannot be passed without a valid CartTypeName or CompartmentName", data.BatchName);
            }

            // An existing batch with that exact name is reused; otherwise a new one is added (not
            // yet saved) and recorded in createdObjects so it can be removed on failure.
            Batch? batch = await _db.Batches.FirstOrDefaultAsync(x => x.Name == data.BatchName).ConfigureAwait(false);

            if (batch == null)
            {
                batch = new Batch
                {
                    Name = data.BatchName,
                    Sequence = data.BatchSequence,
                    CreateDateTime = DateTime.UtcNow
                };
                _db.Batches.Add(batch);

                createdObjects.Batch = batch;
            }

            orderHead.Batch = batch;
        }

        if (!string.IsNullOrEmpty(data.PickZoneName))
        {
            // Zone names are matched case-insensitively. An order may only point to a pick zone,
            // so a matching zone of another type is left alone and a new pick zone with the same
            // name is created instead.
            var z = await _db.Zones.FirstOrDefaultAsync(z => z.Name.ToUpper() == data.PickZoneName.ToUpper()).ConfigureAwait(false);

            if (z == null)
            {
                z = new CYNOTIA.Mgr.Dom.Entities.Zone { Name = data.PickZoneName, Type = ZoneType.Pick };
                _db.Zones.Add(z);
                createdObjects.Zones.Add(z);
                orderHead.Zone = z;
            }
            else
            {
                if (z.Type == ZoneType.Pick)
                {
                    orderHead.Zone = z;
                }
                else
                {
                    //illegal, can't assign allocation zone to order.
                    z = new CYNOTIA.Mgr.Dom.Entities.Zone { Name = data.PickZoneName, Type = ZoneType.Pick };
                    _db.Zones.Add(z);
                    createdObjects.Zones.Add(z);
                    orderHead.Zone = z;
                }
            }
        }

        if (!string.IsNullOrEmpty(data.PickAreaName))
        {
            // Areas are matched case-insensitively and created when missing; there is no type rule
            // for areas.
            var z = await _db.Areas.FirstOrDefaultAsync(z => z.Name.ToUpper() == data.PickAreaName.ToUpper()).ConfigureAwait(false);

            if (z == null)
            {
                z = new CYNOTIA.Mgr.Dom.Entities.Area { Name = data.PickAreaName };
                _db.Areas.Add(z);
                createdObjects.Areas.Add(z);
                orderHead.Area = z;
            }
            else
            {
                orderHead.Area = z;
            }
        }

        // The header is only added to the context here. Because it is tracked from now on, any
        // later SaveChangesAsync inside the detail loop also writes it and the lines added so far.
        _db.OrderHeaders.Add(orderHead);

        createdObjects.OrderHeader = orderHead;

        // In portal mode this is overwritten with each line's unprefixed item number; it feeds the
        // alias created for a new portal item.
        clientItemAlias = "";

        // Each import line becomes one OrderDetail, or, when the item number is a kit, one
        // OrderDetail per kit component.
        foreach (var iod in data.OrderDetails)
        {
            OrderDetail orderDetail = new OrderDetail
            {
                OrderHeader = orderHead,
                LineNumber = iod.LineNumber!.Value,
                Quantity = iod.Quantity,
                Sequence = iod.PickSequence,
                Notes = iod.LineNotes,
                HostId = iod.HostId,
                UnitOfMeasure = iod.UOM,
                PresentationPriority = iod.PresentationPriority,
                Color = iod.PresentationColor,
                NeedsAllocation = data.DoAllocateNow,
                LineValue = iod.LineValue
            };

            // An unknown device name is ignored; a known one pre-assigns the line to that device
            // and marks it InProcess.
            if (!string.IsNullOrEmpty(iod.Device))
            {
                var dev = await _db.Devices.FirstOrDefaultAsync(d => d.Name.ToUpper() == iod.Device.ToUpper()).ConfigureAwait(false);

                if (dev != null)
                {
                    orderDetail.DeviceId = dev.Id;
                    orderDetail.Status = OrderDetailStatus.InProcess;
                }
            }

            // Earlier validation rejects empty item numbers, so this block is only skipped for
            // whitespace-only ones.
            if (!string.IsNullOrWhiteSpace(iod.ItemNumber))
            {
                string itemNumberCache;
                // In portal mode the item number is prefixed like the order number, for example
                // "AB-SKU1", while the raw "SKU1" is kept as clientItemAlias.
                if (appSettings.CustomerPortal)
                {
                    itemNumberCache = client.Prefix + appSettings.ClientDeliminator + iod.ItemNumber;
                    clientItemAlias = iod.ItemNumber;
                }
                else
                {
                    itemNumberCache = iod.ItemNumber;
                }

                // Item numbers are matched case-insensitively against the prefixed or plain
                // number.
                ItemMaster? item =
                    await _db.ItemMasters.FirstOrDefaultAsync(itm =>
                        itm.ItemNumber.ToUpper() == itemNumberCache.ToUpper()).ConfigureAwait(false);
                KitHeader? kit = null;


                if (item == null)
                {
                    ItemAlias? itemAlias;
                    // When no item has that number, an alias is tried: in portal mode by the raw
                    // item number as sent, otherwise by the same number used for the item lookup.
                    if (appSettings.CustomerPortal)
                    {
                        itemAlias =
                            await _db.ItemAliases
                                .Include(ia => ia.ItemMasters)
                                .FirstOrDefaultAsync(i => i.Value.ToUpper() == iod.ItemNumber.ToUpper(),
                                    cancellationToken: CancellationToken.None)
                                .ConfigureAwait(false);
                    }
                    else
                    {
                        itemAlias =
                            await _db.ItemAliases
                                .Include(ia => ia.ItemMasters)
                                .FirstOrDefaultAsync(i => i.Value.ToUpper() == itemNumberCache.ToUpper(),
                                    cancellationToken: CancellationToken.None)
                                .ConfigureAwait(false);
                    }

                    if (itemAlias != null)
                    {
                        // An alias that exists but is linked to no items blocks the line; all
                        // entities recorded so far are removed before the error is returned.
                        if (!itemAlias.ItemMasters.Any())
                        {
                            await RemoveChangesAsync(createdObjects).ConfigureAwait(false);
                            return new LegacyImportResponse()
                            {
                                ErrorCode = 1,
                                Message = string.Format(
                                    "Cannot assign/create Item [{0}]. Alias with this value [{0}] exists with no Items.",
                                    iod.ItemNumber)
                            };
                        }
                        else if (itemAlias.ItemMasters.Any())
                        {
                            // In portal mode the alias is only accepted through the item whose
                            // number equals the prefixed number; if none matches, item stays null
                            // and the kit lookup runs.
                            if (appSettings.CustomerPortal)
                            {
                                item = itemAlias.ItemMasters.FirstOrDefault(itm =>
                                    itm.ItemNumber.ToUpper() == itemNumberCache.ToUpper());
                            }
                            else
                            {
                                // Outside portal mode the alias must resolve to exactly one item,
                                // otherwise the import is undone and rejected as ambiguous.
                                if (itemAlias.ItemMasters.Count == 1)
                                {
                                    item = itemAlias.ItemMasters.FirstOrDefault();
                                }
                                else
                                {
                                    await RemoveChangesAsync(createdObjects).ConfigureAwait(false);
                                    return new LegacyImportResponse()
                                    {
                                        ErrorCode = 1,
                                        Message = string.Format(
                                            "Cannot assign/create Item [{0}]. Alias with multiple Items exists with this value [{0}].",
                                            iod.ItemNumber)
                                    };
                                }
                            }
                        }
                    }

                    if (item == null)
                    {
                        // it's possible that it's a kit item. 
                        kit = await _db.Kits.Include(kh => kh.Items).ThenInclude(ki => ki.Item)
                            .FirstOrDefaultAsync(kh => kh.Enabled && kh.KitNumber == itemNumberCache).ConfigureAwait(false);
                    }

                    if (item == null && kit == null)
                    {
                        // This check compares the alias value exactly, while the earlier alias
                        // lookup ignored case.
                        var ialiascheck = await _db.ItemAliases.AnyAsync(ia => ia.Value == itemNumberCache).ConfigureAwait(false);

                        if (ialiascheck)
                        {
                            await RemoveChangesAsync(createdObjects).ConfigureAwait(false);
                            return new LegacyImportResponse()
                            {
                                ErrorCode = 1,
                                Message = "Alias with this Item Number exists. " + iod.ItemNumber
                            };
                        }
                        else
                        {
                            // An unknown item number that is neither an alias nor a kit creates a
                            // new item from the line's item fields, owned by the client in portal
                            // mode.
                            item = new ItemMaster
                            {
                                ItemNumber = itemNumberCache,
                                RequireLotNumber = iod.ItemRequiresLot,
                                RequireSerialNumber = iod.ItemRequiresSerial,
                                ItemDescription = iod.ItemDescription,
                                RequireProductionDate = iod.ItemRequiresProductionDate,
                                HasAttributes = iod.ItemRequiresAttributes,
                                CaseQuantity = iod.ItemCaseQuantity,
                                ItemAliases = new List<ItemAlias>(),
                                ItemMetadataList = new List<ItemMetadata>(),
                                ClientId = client?.Id
                            };
                        }

                        // A new item without a description uses its item number as the
                        // description.
                        if (string.IsNullOrEmpty(item.ItemDescription))
                        {
                            item.ItemDescription = item.ItemNumber;
                        }

                        _db.ItemMasters.Add(item);
                        createdObjects.Items.Add(item);
                        // Saved immediately so the item has a key before aliases and metadata
                        // refer to it; this save also writes the header and any lines already
                        // added.
                        await _db.SaveChangesAsync().ConfigureAwait(false);

                        if (iod.ItemAliases != null && iod.ItemAliases.Count > 0)
                        {
                            List<LegacyImportResponse> potentialErrors = new List<LegacyImportResponse>();
                            // Blank alias values are skipped, and each value is stored in upper
                            // case; for example "abc" and "ABC" both become "ABC".
                            foreach (var aliasValue in iod.ItemAliases.Where(ia => !string.IsNullOrWhiteSpace(ia)))
                            {
                                var aliasString = aliasValue.ToUpper();

                                // An alias value already attached to this item is skipped rather
                                // than reported.
                                if (item.ItemAliases != null && item.ItemAliases.Count > 0 && item.ItemAliases.Any(ia => ia.Value.ToUpper() == aliasString))
                                {
                                    // no need to be an error really, L4W sends dupes.
                                    continue;
                                }

                                ItemAlias? alias =
                                    await _db.ItemAliases.FirstOrDefaultAsync(ia => ia.Value.ToUpper() == aliasString).ConfigureAwait(false);

                                if (alias == null)
                                {
                                    // A new alias value may not equal an existing item number.
                                    // Each such clash is collected instead of returned at once, so
                                    // all of them are reported together after the loop.
                                    var possibleItem =
                                        await _db.ItemMasters.FirstOrDefaultAsync(i =>
                                            i.ItemNumber.ToUpper() == aliasString).ConfigureAwait(false);
                                    if (possibleItem != null)
                                    {
                                        potentialErrors.Add(
                                            new LegacyImportResponse()
                                            {
                                                ErrorCode = 1,
                                                Message =
                                                    $"Item Number [{item.ItemNumber}] Alias's Value: [{aliasString}], is used as an Item Number"
                                            });
                                        continue;
                                    }

                                    // A missing alias is created and saved immediately so its Id
                                    // can be put on the metadata row below; an existing alias with
                                    // the same value is reused.
                                    alias = new ItemAlias { Value = aliasString };
                                    _db.ItemAliases.Add(alias);
                                    createdObjects.Alises.Add(alias);
                                    await _db.SaveChangesAsync().ConfigureAwait(false);
                                }

                                // Each newly linked alias gets an ItemMetadata row with
                                // Description "UPC" and Quantity 1, and is attached to the item's
                                // alias and metadata lists.
                                if (!item.ItemAliases.Contains(alias))
                                {
                                    var md = new ItemMetadata()
                                    {
                                        ItemAliasId = alias.Id,
                                        Description = "UPC",
                                        Quantity = 1
                                    };

                                    item.ItemAliases.Add(alias);
                                    _db.ItemMetadata.Add(md);
                                    createdObjects.Metadata.Add(md);
                                    item.ItemMetadataList.Add(md);
                                    await _db.SaveChangesAsync().ConfigureAwait(false);
                                }
                            }

                            // Any collected clash undoes everything recorded in createdObjects and
                            // returns one message joining all clashes with ", ".
                            if (potentialErrors.Count > 0)
                            {
                                await RemoveChangesAsync(createdObjects).ConfigureAwait(false);
                                var strings = potentialErrors.Select(x=>x.Message).ToList();
                                var message = string.Join(", ",strings);

                                return new LegacyImportResponse()
                                {
                                    ErrorCode = 1,
                                    Message = message
                                };
                            }
                        }
                        else if (appSettings.CustomerPortal)
                        {
                            var alias = await _db.ItemAliases
                                .AsNoTracking()
                                .FirstOrDefaultAsync(a => a.Value.ToUpper() == clientItemAlias.ToUpper()).ConfigureAwait(false);

                            if (alias is null)
                            {
                                alias = new ItemAlias()
                                {
                                    Value = clientItemAlias
                                };

                                _db.ItemAliases.Add(alias);
                                await _db.SaveChangesAsync().ConfigureAwait(false);

                                var md = new ItemMetadata()
                                {
                                    ItemAliasId = alias.Id,
                                    ItemMasterId = item.Id,
                                    Description = "UPC",
                                    Quantity = 1
                                };
                                _db.ItemMetadata.Add(md);

                                item.ItemAliases.Add(alias);
                                item.ItemMetadataList.Add(md);
                                await _db.SaveChangesAsync().ConfigureAwait(false);
                            }
                        }
                    }
                }

                // A resolved item is set on the line. A kit instead expands into one line per
                // component, each with the same line number and BundleNumber set to the kit
                // number.
                if (item != null)
                {
                    orderDetail.ItemMaster = item;
                }
                else if (kit != null)
                {
                    foreach (var ki in kit.Items)
                    {
                        var kitOrderDetail = new OrderDetail
                        {
                            OrderHeader = orderHead,
                            LineNumber = iod.LineNumber ?? 0, // this should always be a good value from above...
                            Sequence = iod.PickSequence,
                            Notes = iod.LineNotes,
                            HostId = iod.HostId,
                            UnitOfMeasure = iod.UOM,
                            PresentationPriority = iod.PresentationPriority,
                            Color = iod.PresentationColor,
                            NeedsAllocation = data.DoAllocateNow,
                            DeviceId = orderDetail?.DeviceId,
                            Status = orderDetail.Status,
                            LineValue = iod.LineValue,
                            ItemMasterId = ki.Item.Id,
                            ItemMaster = ki.Item,
                            BundleNumber = itemNumberCache,
                            Quantity = ki.Quantity * orderDetail.Quantity //Confusing CYNOTIA language. This is kit item quantity per quantity of kits ordered.
                        };

                        _db.OrderDetails.Add(kitOrderDetail);
                        createdObjects.OrderDetails.Add(kitOrderDetail);
                    }

                    //Set to null so the base kit line doesn't get added to the order details below.
                    orderDetail = null;
                }
                else
                {
                    return new LegacyImportResponse() { ErrorCode = 1, Message = "Error with Item Number. " + iod.ItemNumber };
                }
            }

            if (!string.IsNullOrWhiteSpace(iod.PickLocation) && orderDetail != null)
            {
                // Pick locations are matched by exact name; a missing one is created as a pick
                // location, with a pick zone when the line names one.
                Location? loc = await _db.Locations.FirstOrDefaultAsync(l => l.Name == iod.PickLocation).ConfigureAwait(false);
                if (loc == null)
                {
                    CYNOTIA.Mgr.Dom.Entities.Zone? z = null;

                    if (!string.IsNullOrWhiteSpace(iod.Zone))
                    {
                        // The zone rule is the same as for the header: a missing zone, or a
                        // non-pick zone with that name, leads to a new pick zone with that name.
                        z = await _db.Zones.FirstOrDefaultAsync(z => z.Name.ToUpper() == iod.Zone.ToUpper()).ConfigureAwait(false);
                        if (z == null)
                        {
                            z = new CYNOTIA.Mgr.Dom.Entities.Zone { Name = iod.Zone, Type = ZoneType.Pick };
                            _db.Zones.Add(z);
                            createdObjects.Zones.Add(z);
                        }
                        else if (z.Type != ZoneType.Pick)
                        {
                            //illegal.
                            z = new CYNOTIA.Mgr.Dom.Entities.Zone { Name = iod.Zone, Type = ZoneType.Pick };
                            _db.Zones.Add(z);
                            createdObjects.Zones.Add(z);
                        }
                    }


                    var dislayName = iod.PickLocation;
                    loc = new Location
                    {
                        Name = iod.PickLocation,
                        DisplayName = dislayName,
                        Zone = z,
                        LocType = LocationType.Pick,
                        LastUpdated = DateTime.UtcNow,
                        PickSequence = iod.PickSequence,
                    };

                    _db.Locations.Add(loc);
                    createdObjects.Locations.Add(loc);
                    // Saved immediately, which also writes the header and any lines already added.
                    await _db.SaveChangesAsync().ConfigureAwait(false);
                }

                orderDetail.PickLocation = loc;

                // A fixed pick location means the line needs no allocation when the allocation
                // method is HostDefined (the host gives the pick locations).
                if (appSettings.AllocationMethod == AllocationMethod.HostDefined)
                {
                    orderDetail.NeedsAllocation = false;
                }
            }

            // Only non-kit lines reach this point with a detail still set; kit component lines
            // were added inside the kit branch.
            if (orderDetail != null)
            {
                _db.OrderDetails.Add(orderDetail);
                createdObjects.OrderDetails.Add(orderDetail);
            }
        }

        //if this order is pre-assigned to device, set the status.
        if (orderHead.OrderDetails.Any(d => d.DeviceId != null))
        {
            orderHead.OrderStatus = LegacyOrderStatus.InProcess;
        }

        try
        {
            // Final save of the header, lines and any unsaved batch, zones and areas. An exception
            // here becomes a Duplicate response whose message is HandleException's text plus ":"
            // and the order number.
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            duplicateError = HandleException(ex) + ":" + orderHead.OrderNumber;
            return LegacyImportResponse.Duplicate(duplicateError);
        }

        if (!string.IsNullOrEmpty(duplicateError))
        {
            return new LegacyImportResponse()
            {
                ErrorCode = 1,
                Message = duplicateError
            };
        }

        // Case conversion needs the saved header Id, so it runs only after the save, and only when
        // the system allows multiple units of measure and the import asks for conversion.
        if (appSettings.MultipleUOM && data.CaseConvert)
        {
            // the order could've come in with eaches and cases... convert to cases if appropriate
            await ConvertEachesToCasesAsync(orderHead.Id).ConfigureAwait(false);
        }

        var allocateManually = data.DoAllocateNow;
        bool isWorkOrder = false;
        // Counts units for the history log: each lines add their quantity, and case lines add
        // cases times the item's CaseQuantity. For example 5 eaches plus 2 cases of 12 gives 29.
        var totalHostQuantity = orderHead.OrderDetails.Where(d => d.UnitOfMeasure == UOM.Each).Sum(d => d.Quantity);

        var caseDetails = orderHead.OrderDetails.Where(d => d.UnitOfMeasure == UOM.Case).ToList();

        if (caseDetails.Count > 0)
        {
            // If any case line's item has no CaseQuantity, no unit total is computed and the order
            // is flagged so Qty2 is left empty.
            if (caseDetails.Any(d => d.ItemMaster.CaseQuantity == null))
            {
                isWorkOrder = true;
            }
            else
            {
                foreach (var cd in caseDetails)
                {
                    var caseQty = cd.Quantity;
                    int? hostQtyPerCase = cd.ItemMaster?.CaseQuantity;
                    var dev = (caseQty * hostQtyPerCase) ?? 1;
                    totalHostQuantity = totalHostQuantity + dev;
                }
            }
        }

        // Qty1 is the number of detail lines after kit expansion; CustomField5 is nullable and
        // written as an empty string when absent.
        HistoryLog recordOrder = new HistoryLog
        {
            OrderNumber = data.OrderNumber,
            RecordDateTime = DateTime.UtcNow,
            Type = HistoryLogRecordType.OrderCreated,
            Qty1 = orderHead.OrderDetails.Count.ToString(),
            Qty2 = isWorkOrder ? string.Empty : totalHostQuantity.ToString(),
            DateTime1 = data.ShipDateTime,
            Batch = data.BatchName,
            Attributes = data.ExternalId,
            CustomField1 = data.CustomField1,
            CustomField2 = data.CustomField2,
            CustomField3 = data.CustomField3,
            CustomField4 = data.CustomField4,
            CustomField5 = data.CustomField5 == null ? "" : data.CustomField5.Value.ToString(),
            Area1 = data.PickAreaName
        };

        _db.HistoryLogs.Add(recordOrder);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // The trigger gets the saved order Id; its returned Task is not awaited, so Success is
        // returned without waiting for the callback to finish.
        orderCreateHostTrigger?.Invoke(orderHead.Id);

        return new LegacyImportResponse() { ErrorCode = 0, Message = "Success" };
    }
}
