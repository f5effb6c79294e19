/*
 * Commits received goods in two flows: a blind-receiving commit for one scanned LPN, and a putaway
 * commit for a list of per-receipt requests. Blind receiving checks the putaway zone, loads
 * matching pre-receipts and open orders through the two lookup helpers below, validates them,
 * rejects receipts already committed, then hands off to ReceivingCommitService. Putaway commit
 * validates inventory statuses, then commits each request in order and stops at the first error.
 * Both read the active app settings first and pass the optional host trigger callbacks through to
 * ReceivingCommitService unchanged.
 */
using LinqKit;
using CYNOTIA.Cmn.Dom.Entities.Enums;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Extensions;
using CYNOTIA.Mgr.Services.Receiving.Models;
using CYNOTIA.Mgr.Services.Receiving.Validators;
using CYNOTIA.Mgr.Services.Receiving.Validators.ReceiptLpn;
using CYNOTIA.Mgr.Services.Receiving.Validators.ReceiptValidator;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Dom.Entities.Extensions;
using CYNOTIA.Mgr.Services.Licenses;

namespace CYNOTIA.Mgr.Services.Receiving;

public partial class ReceivingService: IReceivingService
{
    /// <summary>
    /// Returns an error result at the first failed check; only when every check passes does
    /// ReceivingCommitService perform the commit.
    /// </summary>
    public async Task<ErrorOr<BlindReceivingCommitResponse>> BlindReceivingCommit(string deviceIdentifier, int userId, BlindReceivingCommitRequest request, Action<PurchaseOrderPutaway>? newHostTrigger = null, Action<PoPutaway>? legacyHostTrigger = null)
    {
        var appSettings = await _unitOfWork.AppSettingRepository.Get((x => x.Active)).ConfigureAwait(false);
        // Runs before any receipts are loaded, so a zone that disallows blind receiving fails
        // without further queries.
        if (!await new NoReceiptAllowedInPutawayZoneValidator(_unitOfWork, request.Lpn, userId, request.PutawayZoneId).Validate())
            return ErrorOr<BlindReceivingCommitResponse>.From(new List<Error> { NoReceiptAllowedInPutawayZoneValidator.BlindReceivingNotAllowedInPutawayZone });

        var preReceiptWithRelatedObjects = await GetPreReceiptsWithRelatedObjects(request);
        var orderWithObjects = await GetOrdersWithRelatedObjects(request);

        // Bundles the loaded receipts and orders with the request data so the pre-commit validator
        // and the commit service work from the same objects.
        var receivingModel = new ReceivingCommitObjects()
        {
            Lpn = request.Lpn,
            Receipts = preReceiptWithRelatedObjects,
            ScannedLpns = request.ScannedLpns,
            UserId = userId,
            PutawayZoneId = request.PutawayZoneId,
            Orders = orderWithObjects
        };

        // A validation error is returned with its own error list rather than a custom error.
        var validationResult = await new BlindReceivingPreCommitValidator().Validate(null, receivingModel);

        if (validationResult.IsError)
            return ErrorOr<BlindReceivingCommitResponse>.From(validationResult.Errors);

        // A pre-receipt counts as already committed when both its license and its inventory status
        // are set.
        var purchaseOrders = await _unitOfWork.PoDetailReceiptRepository.All(x =>
            preReceiptWithRelatedObjects.Select(p => p.PoDetailReceiptId).Contains(x.PoDetailReceiptId) &&
            x.LicenseId != null && x.InventoryStatusId != null);

        // The error lists each affected purchase order number once, comma-joined; for example, two
        // receipts on PO A and one on PO B give "A,B".
        if (purchaseOrders.Any())
            return ErrorOr<BlindReceivingCommitResponse>.From(new List<Error> {PurchaseOrderCommitted.Create(purchaseOrders.Select(p=>p.PoDetail.Po.PurchaseOrderNumber).Distinct().JoinStrings(","))});

        var receivingService = new ReceivingCommitService();

        return await receivingService.BlindReceivingCommit(_unitOfWork, deviceIdentifier, request, receivingModel, appSettings, newHostTrigger, legacyHostTrigger);
    }

    /// <summary>
    /// Commits are processed in list order, and the first unmatched receipt or failed commit ends
    /// the method with that error.
    /// </summary>
    public async Task<ErrorOr<PutawayCommitResponse>> PutawayCommit(int deviceId, int userId, List<PutawayCommit> commits, Action<PurchaseOrderPutaway>? newHostTrigger = null, Action<PoPutaway>? legacyHostTrigger = null)
    {
        var appSettings = await _unitOfWork.AppSettingRepository.Get((x => x.Active)).ConfigureAwait(false);
        var user = await _repositories.UserRepository.Get(u => u.UserId.Equals(userId)).ConfigureAwait(false);
        var operationsUser = await _repositories.UserRepository.Get(u => u.Username.Equals(User.CYNOTIA_OPERATIONS_USER_NAME));

        // All inventory statuses are checked up front, before any commit is attempted.
        if (!await new InventoryStatusAssignedValidator(_unitOfWork).Validate(commits.Select(x => x.InventoryStatusId).ToArray()))
            return ErrorOr<PutawayCommitResponse>.From(new List<Error> { Error.Custom(0, CYNOTIA.Cmn.Services.DomainErrorDescriptions.InventoryStatusRequired, DomainErrorDescriptions.MISSING_INVENTORY_STATUS) });

        var device = await _unitOfWork.DeviceRepository.Get(d => d.DeviceId.Equals(deviceId)).ConfigureAwait(false);
        var preReceiptsIds = commits.Select(x => x.ReceiptId).ToArray();
        // Starting timestamp for the inventory positions; it is advanced after each successful
        // commit.
        var serviceTimestamp = DateTime.UtcNow;

        foreach (var receiptCommitRequest in commits)
        {
            var location = await _repositories.LocationRepository.Get(l => l.Barcode.Equals(receiptCommitRequest.LocationBarcode)).ConfigureAwait(false);

            // Receipts reserved for a return or already linked to a master receipt are excluded,
            // so requesting one of them produces the not-matched error below.
            var preReceipts = await _unitOfWork.PoDetailReceiptRepository.All(x => preReceiptsIds.Contains(x.PoDetailReceiptId) && x.ReservedForReturnId == null && x.MasterReceiptId == null);

            preReceipts ??= new List<PoDetailReceipt>();

            var pr = preReceipts.FirstOrDefault(x => x.PoDetailReceiptId.Equals(receiptCommitRequest.ReceiptId));

            if (pr == null)
                return ErrorOr<PutawayCommitResponse>.From(new List<Error> { PutawayPreReceiptNotMatched.Create() });

            // The location comes from the request's barcode; the device ID is passed only when the
            // device lookup found a device.
            var result = await new ReceivingCommitService()
                .Commit(appSettings, null, receiptCommitRequest.Lpn, pr, new InventoryPosition(location, serviceTimestamp), DateTime.Now, user!.UserId, operationsUser,
                    receiptCommitRequest.Quantity, newHostTrigger, legacyHostTrigger, null, deviceId: device?.DeviceId)
                .ConfigureAwait(false);

            if (result.IsError)
                return ErrorOr<PutawayCommitResponse>.From(result.Errors);

            // Keeps the timestamps of successive commits distinct and ordered; with an increment
            // of 5 ms, three commits get T, T+5 and T+10.
            serviceTimestamp = serviceTimestamp.AddMilliseconds(appSettings.InventoryActivityTimestampIncrementInMilliseconds);
        }

        return ErrorOr<PutawayCommitResponse>.From(new PutawayCommitResponse());
    }

    /// <summary>
    /// Selects the request's receipts, narrowed further by product, unit of measure and brand when
    /// those are supplied; a null filter value is not applied.
    /// </summary>
    public Task<List<PoDetailReceipt>> GetPreReceiptsWithRelatedObjects(BlindReceivingCommitRequest request)
    {
        var receiptIds = request.ReceiptElements.Select(x => x.ReceiptId).ToArray();

        var preReceiptPredicate = PredicateBuilder.New<PoDetailReceipt>(false);

        preReceiptPredicate.And(x => receiptIds.Contains(x.PoDetailReceiptId));

        // Product and unit of measure are matched against the detail's original prepack item,
        // while brand is matched against its current item.
        if (request.ProductId != null)
            preReceiptPredicate.And(x => x.PoDetail.OriginalPrepackItem.ProductId.Equals(request.ProductId));

        if (request.UomId != null)
            preReceiptPredicate.And(x => x.PoDetail.OriginalPrepackItem.UomId.Equals(request.UomId));

        if (request.BrandId != null)
            preReceiptPredicate.And(x => x.PoDetail.CurrentItem.BrandId.Equals(request.BrandId));

        // Returns the query task directly, converting its result to a list in the continuation
        // instead of awaiting here.
        return _unitOfWork.PoDetailReceiptRepository.All(preReceiptPredicate).ContinueWith(x => x.Result.ToList());
    }

    /// <summary>
    /// Finds open purchase orders having any detail with a receipt matching the first receipt
    /// element's ID; the request's other receipt elements are not considered.
    /// </summary>
    public async Task<List<PoHeader>> GetOrdersWithRelatedObjects(BlindReceivingCommitRequest request)
    {
        var orders =
            await _unitOfWork.PoHeaderRepository.All(x => x.PoDetail.Any(d =>
                                                              d.PoDetailReceipt.Any(r =>
                                                                  r.PoDetailReceiptId == request
                                                                      .ReceiptElements.FirstOrDefault().ReceiptId)) &&
                                                          x.PoHeaderStatusId == (int)PurchaseOrderStatus.Open);

        return orders.ToList();
    }
}
