/*
 * Commits tablet receiving rows against purchase-order lines, optionally putting them straight
 * into storage, then updates inventory, history and PO status. It checks the request, app
 * settings, user group and zone restriction. It then saves one PoDetailReceipt plus a history row
 * per usable row, adding a putaway when the group both receives to storage and auto-approves.
 * Receipts that were put away are then pushed into inventory through the inventory service, and
 * the touched PO headers are re-totalled. Host triggers are raised along the way; which of each
 * legacy/new pair fires depends on PerformOrderOperationsFrom.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.DataStructures;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.Inventories.Core.Models;
using CYNOTIA.Mgr.Services.Receiving.Models;

namespace CYNOTIA.Mgr.Services.Receiving;

public partial class ReceivingService : IReceivingService
{
	/// <summary>
	/// Of each legacy/new trigger pair, only the one matching the single-location tablet setting
	/// can fire, and a null delegate simply skips that notification; triggers run synchronously
	/// inside the commit, before or between SaveChanges calls.
	/// </summary>
	public async Task<ErrorOr<ReceivingCommitResponse>> CommitReceiptsAsync(int userId, int deviceId, ReceivingCommitReceiptsRequest data,
		Action<PoReceive>? legacyReceivedHostTrigger, Action<PurchaseOrderReceive>? newReceivedHostTrigger,
		Action<PoPutaway>? legacyPutawayHostTrigger, Action<PurchaseOrderPutaway>? newPutawayHostTrigger,
		Action<PoComplete>? legacyCompleteHostTrigger, Action<PurchaseOrderComplete>? newCompleteHostTrigger)
	{
		// An empty request is rejected before any database access, so nothing is written.
		if (data == null || !data.Receipts.Any())
			return Error.Validation("General.Validation", "No data received.");

		var appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
		if (appSettings is null)
			return Error.NotFound("General.NotFound", "Could not resolve app settings.");

		var user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
		if (user is null)
			return Error.NotFound("General.NotFound", "Could not find user.");
		if (user.UserGroup is null)
			return Error.Conflict("General.Conflict", "User not assigned to a user group.");

		// The same flag later switches the history Area1 column from the location's area to its
		// facility.
		bool restrictPoAndZone = appSettings.PerformOrderOperationsFrom
			== TabletAppType.AdvancedReceivingSingleLocation;
		var zoneIds = await GetReceivingRestrictedZoneIdsAsync(user, restrictPoAndZone).ConfigureAwait(false);
		// Every row's LocationId is passed here, including nulls from cart-only rows; one failing
		// location rejects the whole request before anything is saved.
		if (!await AllLocationsInZonesAsync(zoneIds, data.Receipts.Select(r => r.LocationId)).ConfigureAwait(false))
			return Error.Conflict("General.Conflict", "Cannot receive due to zone restriction.");

		// The device may not exist; every later use falls back to an empty device name.
		var device = await _db.Devices
			.FirstOrDefaultAsync(d => d.Id == deviceId)
			.ConfigureAwait(false);

		// Only rows that have a location or a cart assigned are committed.
		var rcpsToCommit = new List<ReceivingCommitReceipt>();
		foreach (var rcp in data.Receipts)
		{
			if (rcp.LocationId != null)
				rcpsToCommit.Add(rcp);
			else if (rcp.CartId != null)
				rcpsToCommit.Add(rcp);
		}


		// Both flags come from the user's group, so two users can commit the same data with
		// different outcomes.
		bool autoApproveReceipts = user.UserGroup.ReceivingSettings.AutoApprovePurchaseOrderReceipts;
		bool receiveToStorage = user.UserGroup.ReceivingSettings.ReceiveToStorage;

		// Holds only receipts that received a putaway in this call, and so drives the inventory
		// step below.
		var poDetailReceipts = new List<PoDetailReceipt>();
		var committedReceipts = new List<ReceivingCommitResponseReceipt>();
		// May hold the same header id several times when rows share a PO; the later Contains query
		// tolerates duplicates.
		var poIds = new List<int>();
		// One timestamp is shared by every receipt, lot, putaway and history row of this commit.
		var now = DateTime.UtcNow;

		if (rcpsToCommit.Any())
		{
			foreach (var rcp in rcpsToCommit)
			{
				// Normalize a manually-typed lot number before it is looked up or stored.
				rcp.LotNumber = rcp.LotNumber.NormalizeScan();

				// When lots are tracked and no lot with this number exists yet
				// (case-insensitive match), a new lot row is created.
				string? resolvedLotNumber = null;
				// When an existing lot matches, resolvedLotNumber stays null and the request's own
				// casing is stored, for example a stored lot ab12 matched by AB12 records AB12 on
				// the receipt.
				if (appSettings.TrackLotInventory && rcp.RequireLotNumber)
				{
					var lot = await _db.Lots
						.FirstOrDefaultAsync(l => l.LotNumber.ToUpper() == rcp.LotNumber.ToUpper())
						.ConfigureAwait(false);

					if (lot == null)
					{
						// Expiration is the creation time when DefaultLotExpirationToCreatedDate
						// is set, otherwise the parsed request value converted to UTC, or the
						// creation time when none is supplied; an unparsable string makes
						// DateTime.Parse throw out of this method.
						lot = new Lot
						{
							LotNumber = rcp.LotNumber,
							ExpirationDate = appSettings.DefaultLotExpirationToCreatedDate
								? now
								: (!string.IsNullOrEmpty(rcp.LotExpirationDateTime)
									? DateTime.Parse(rcp.LotExpirationDateTime).ToUniversalTime()
									: now),
							CreatedDateTime = now,
							UpdatedDateTime = now,
							UpdatedBy = user.UserName
						};
						_db.Lots.Add(lot);
						// Saving at once makes the lot visible to the lookup of later rows in the
						// same request, so two rows carrying one new lot number create it only
						// once.
						await _db.SaveChangesAsync().ConfigureAwait(false);

						resolvedLotNumber = lot.LotNumber;
					}
				}

				if (resolvedLotNumber is null)
				{
					resolvedLotNumber = rcp.LotNumber;
				}

				// Client and item are loaded eagerly because the triggers and history row below
				// read them.
				var poDetail = await _db.PoDetails
					.Include(pd => pd.PoHeader)
						.ThenInclude(ph => ph.Client)
					.Include(pd => pd.ItemMaster)
					.FirstOrDefaultAsync(c => c.Id == rcp.PoLineId)
					.ConfigureAwait(false);

				// A row whose PO line is not found is skipped silently and gets no entry in the
				// response.
				if (poDetail != null)
				{
					poIds.Add(poDetail.PoHeaderId);

					// The location snapshot only feeds the new-style triggers and the history zone
					// name.
					var snapshot = await BuildInventoryPositionAsync(rcp.LocationId).ConfigureAwait(false);

					var poDetailReceipt = new PoDetailReceipt
					{
						PoDetailId = rcp.PoLineId,
						PoDetail = poDetail,
						ReceivedUserId = user.Id,
						Status = PoDetailReceiptStatus.Received,
						ReceivedDateTime = now,
						ReceivedQuantity = rcp.ReceivedQty,
						ReceivedCartId = rcp.CartId,
						ReceivedCartCompartmentId = rcp.CartCompartmentId,
						ReceivedLocationId = rcp.LocationId,
						LotNumber = resolvedLotNumber,
						ApprovalStatus = autoApproveReceipts
							? PoReceiptApprovalStatus.Approved
							: PoReceiptApprovalStatus.ReceivedNotApproved,
					};

					poDetail.PoDetailReceipts.Add(poDetailReceipt);

					if (appSettings.PerformOrderOperationsFrom == TabletAppType.AdvancedReceivingSingleLocation)
					{
						if (newReceivedHostTrigger != null)
						{
							newReceivedHostTrigger(new()
							{
								ItemNumber = poDetail.ItemMaster.ItemNumber,
								ItemId = poDetail.ItemMaster.Uid,
								Quantity = rcp.ReceivedQty,
								LotNumber = resolvedLotNumber,
								LocationName = snapshot.LocationName,
								LocationId = snapshot.LocationId,
								ZoneName = snapshot.ZoneName,
								ZoneId = snapshot.ZoneId,
								FacilityName = snapshot.FacilityName,
								FacilityId = snapshot.FacilityId,
								PoNumber = poDetail.PoHeader?.PoNumber,
								PoLineNumber = poDetail.LineNumber
							});
						}
					}
					else
					{
						if (legacyReceivedHostTrigger != null)
						{
							legacyReceivedHostTrigger(new()
							{
								PoNumber = poDetail.PoHeader?.PoNumber ?? string.Empty,
								BolNumber = poDetail.PoHeader?.BolNumber ?? string.Empty,
								LineNumber = poDetail.LineNumber,
								ItemNumber = poDetail.ItemMaster.ItemNumber,
								ItemDescription = poDetail.ItemMaster?.ItemDescription ?? string.Empty,
								Quantity = rcp.ReceivedQty,
								LotNumber = resolvedLotNumber,
								Location = rcp.LocationName,
								Cart = rcp.CartName,
								User = user.UserName,
								Device = device?.Name ?? string.Empty,
								HostId = poDetail.HostId ?? string.Empty,
								PoHostId = poDetail.PoHeader?.HostId ?? string.Empty,
								CustomField1 = poDetail.PoHeader?.CustomField1 ?? string.Empty,
								CustomField2 = poDetail.PoHeader?.CustomField2 ?? string.Empty,
								CustomField3 = poDetail.PoHeader?.CustomField3 ?? string.Empty,
								CustomField4 = poDetail.PoHeader?.CustomField4 ?? string.Empty,
								CustomField5 = poDetail.PoHeader?.CustomField5,
								ItemCustomField1 = poDetail.CustomField1 ?? string.Empty,
								ItemCustomField2 = poDetail.CustomField2 ?? string.Empty,
								ItemCustomField3 = poDetail.CustomField3 ?? string.Empty,
								ItemCustomField4 = poDetail.CustomField4 ?? string.Empty,
								ItemCustomField5 = poDetail.CustomField5,
								ClientCode = poDetail.PoHeader?.Client?.Prefix ?? string.Empty
							});
						}
					}

					// Every received row gets a standard receipt history entry, whether or not it
					// is later put away.
					_db.HistoryLogs.Add(new()
					{
						PoNumber = poDetail.PoHeader.PoNumber,
						BolNumber = poDetail.PoHeader.BolNumber,
						ItemNumber = rcp.ItemNumber,
						ItemDescription = poDetail.ItemMaster?.ItemDescription ?? string.Empty,
						Qty1 = rcp.ReceivedQty.ToString(),
						Lot = resolvedLotNumber,
						CartLabel = rcp.CartName,
						Location1 = rcp.LocationName,
						Zone1 = snapshot.ZoneName,
						User = user.UserName,
						Device = device?.Name ?? string.Empty,
						Type = HistoryLogRecordType.ReceivingStandardPoReceipt,
						RecordDateTime = now,
						Attributes = poDetail.HostId,
						CustomField1 = poDetail.CustomField1,
						CustomField2 = poDetail.CustomField2,
						CustomField3 = poDetail.CustomField3,
						CustomField4 = poDetail.CustomField4,
						CustomField5 = poDetail.CustomField5?.ToString() ?? ""
					});

					// Receipt and history are persisted per row, so rows handled before a later
					// error or conflict return stay saved.
					await _db.SaveChangesAsync().ConfigureAwait(false);

					committedReceipts.Add(new()
					{
						RowId = rcp.RowId,
						Quantity = rcp.ReceivedQty,
					});
					// Putaway needs both group flags; cart-only rows skip the location branch but
					// still reach the save below.
					if (receiveToStorage && autoApproveReceipts)
					{

						if (rcp.LocationId != null)
						{
							var loc = await _db.Locations
							.Include(l => l.Area)
							.FirstOrDefaultAsync(l => l.Id == rcp.LocationId)
							.ConfigureAwait(false);

							// Only these location types take stock directly. A missing location or
							// any other type leaves the receipt as received, without a putaway.
							// (the shipped LocationType has none of Standard, Stage, Inspection, Parking,
							// Transit: the storable types of PoReceiveService stand for them)
							if (loc != null && StorableTypes.Contains(loc.LocType))
							{
								// Single-item locations reject a second item, both against stored
								// inventory and against earlier rows of this same request.
								if (!loc.MultipleItems)
								{
									// True when the location already holds inventory of any other
									// item, for example item 7 stored there while item 9 is
									// received.
									bool locationIsEmpty = await _db.Inventories.AnyAsync(i =>
										i.LocationId == loc.Id && i.ItemMasterId != poDetail.ItemMasterId).ConfigureAwait(false);

									// Putaways.First is safe here because only receipts with a
									// putaway are added to poDetailReceipts.
									bool selectedItemIsNotEmpty = poDetailReceipts.Any(src =>
										src.Putaways.First().PutawayLocationId == loc.Id && src.PoDetail.ItemMasterId != poDetail.ItemMasterId);

									if (locationIsEmpty || selectedItemIsNotEmpty)
									{
										// Returns immediately; receipts already saved stay
										// persisted, and the inventory step after the loop runs
										// for none of this request's putaways.
										return Error.Conflict("General.Conflict",
											"Location is not empty and Mutliple Items is turned off.");
									}
								}

								var putaway = new Putaway
								{
									PutawayDateTime = now,
									PutawayLocationId = loc.Id,
									PutawayUserId = user.Id,
									Quantity = rcp.ReceivedQty
								};

								poDetailReceipt.Putaways ??= new List<Putaway>();
								poDetailReceipt.Putaways.Add(putaway);

								// After putaway the receipt no longer sits on a cart or receiving
								// location, so both are cleared.
								poDetailReceipt.Status = PoDetailReceiptStatus.Putaway;
								poDetailReceipt.ReceivedCartId = null;
								poDetailReceipt.ReceivedLocationId = null;

								// Added only after the putaway exists, which keeps the First calls
								// in the check above and in the inventory loop valid.
								poDetailReceipts.Add(poDetailReceipt);

								if (appSettings.PerformOrderOperationsFrom == TabletAppType.AdvancedReceivingSingleLocation)
								{
									if (newPutawayHostTrigger != null)
									{
										newPutawayHostTrigger(new()
										{
											ItemNumber = rcp.ItemNumber,
											ItemId = poDetail.ItemMaster.Uid,
											Quantity = rcp.ReceivedQty,
											LotNumber = resolvedLotNumber,
											LocationName = snapshot.LocationName,
											LocationId = snapshot.LocationId,
											ZoneName = snapshot.ZoneName,
											ZoneId = snapshot.ZoneId,
											FacilityName = snapshot.FacilityName,
											FacilityId = snapshot.FacilityId,
											PoNumber = poDetail.PoHeader.PoNumber,
											PoLineNumber = poDetail.LineNumber
										});
									}
								}
								else
								{
									if (legacyPutawayHostTrigger != null)
									{
										legacyPutawayHostTrigger(new()
										{
											PoNumber = poDetail.PoHeader.PoNumber ?? string.Empty,
											BolNumber = poDetail.PoHeader.BolNumber ?? string.Empty,
											LineNumber = poDetail.LineNumber,
											ItemNumber = rcp.ItemNumber,
											ItemDescription = poDetail.ItemMaster?.ItemDescription ?? string.Empty,
											Quantity = rcp.ReceivedQty,
											LotNumber = resolvedLotNumber,
											Location = rcp.LocationName,
											User = user.UserName,
											Device = device?.Name ?? string.Empty,
											HostId = poDetail.HostId ?? string.Empty,
											PoHostId = poDetail.PoHeader.HostId ?? string.Empty,
											Area = loc?.Area?.Name ?? string.Empty,
											PoType = poDetail.PoHeader.PoType,
											ItemCustomField1 = poDetail.ItemMaster?.CustomField1 ?? string.Empty,
											ItemCustomField2 = poDetail.ItemMaster?.CustomField2 ?? string.Empty,
											ItemCustomField3 = poDetail.ItemMaster?.CustomField3 ?? string.Empty,
											ItemCustomField4 = poDetail.ItemMaster?.CustomField4 ?? string.Empty,
											ItemHostId = poDetail.ItemMaster?.ExternalId ?? string.Empty,
											CustomField1 = poDetail.PoHeader.CustomField1 ?? string.Empty,
											CustomField2 = poDetail.PoHeader.CustomField2 ?? string.Empty,
											CustomField3 = poDetail.PoHeader.CustomField3 ?? string.Empty,
											CustomField4 = poDetail.PoHeader.CustomField4 ?? string.Empty,
											CustomField5 = poDetail.PoHeader.CustomField5,
											LocationType = loc?.LocType.ToString() ?? string.Empty,
											ClientCode = poDetail.PoHeader.Client?.Prefix ?? string.Empty
										});
									}
								}
							}
						}

						// Persists the putaway and status change; cart-only or non-storable rows
						// reach this save with nothing new to write.
						await _db.SaveChangesAsync().ConfigureAwait(false);
					}
				}
			}

			// Runs only after all rows are saved, so a conflict return above prevents any
			// inventory being added for this request.
			foreach (var rcp in poDetailReceipts)
			{
				try
				{
					var poDetail = await _db.PoDetails
						.Include(pd => pd.ItemMaster)
						.Include(pd => pd.PoHeader)
							.ThenInclude(ph => ph.Client)
						.Include(pd => pd.PoDetailReceipts)
							.ThenInclude(pdr => pdr.ReceivedLocation)
						.FirstOrDefaultAsync(pod => pod.Id == rcp.PoDetailId);

					if (poDetail != null)
					{
						var firstPutaway = rcp.Putaways.First();

						var putawayLocation = await _db.Locations
							.Include(l => l.Area)
							.Include(l => l.Zone)
							.Include(l => l.Facility)
							.FirstOrDefaultAsync(l => l.Id == firstPutaway.PutawayLocationId);

						// A missing putaway location id becomes 0 and is handed to the inventory
						// service as such.
						var locationId = firstPutaway.PutawayLocationId ?? 0;

						var result = await _newInventoryService.AddInventoryAsync(new AddOrUpdateInventory
						{
							ItemId = poDetail.ItemMasterId,
							LocationId = locationId,
							Quantity = rcp.Putaways.Sum(p => p.Quantity),
							LotNumber = rcp.LotNumber,
							UserId = user.Id,
							UpdatedBy = user.UserName
						});

						// Only log inventory history when AddInventoryAsync
						// succeeded, so the history never claims inventory was
						// placed that was not persisted.
						if (!result.IsError && result.Value != 0)
						{
							_db.HistoryLogs.Add(new()
							{
								PoNumber = poDetail.PoHeader.PoNumber,
								BolNumber = poDetail.PoHeader.BolNumber,
								ItemNumber = poDetail.ItemMaster.ItemNumber,
								ItemDescription = poDetail.ItemMaster.ItemDescription,
								Qty1 = rcp.Putaways.Sum(p => p.Quantity).ToString(),
								Lot = rcp.LotNumber,
								Location1 = rcp.Putaways.FirstOrDefault() == null
									? null
									: putawayLocation?.Name ?? string.Empty,
								User = user.UserName,
								Device = device?.Name ?? string.Empty,
								Type = HistoryLogRecordType.ReceivingPoReceiveToStorage,
								RecordDateTime = now,
								Attributes = poDetail.HostId,
								Area1 = restrictPoAndZone
									? putawayLocation?.Facility?.Name ?? string.Empty
									: putawayLocation?.Area?.Name ?? string.Empty,
								Zone1 = putawayLocation?.Zone?.Name ?? string.Empty
							});

							await _db.SaveChangesAsync().ConfigureAwait(false);
						}
					}
				}
				catch (Exception ex)
				{
					// The first failure ends processing; inventory and history written for earlier
					// receipts are kept.
					return Error.Failure("General.Failure", ex.Message);
				}
			}

			// Only when receipts are auto-approved: update the PO status and
			// complete the PO once everything expected has been put away.
			if (poIds.Any() && autoApproveReceipts)
			{
				var poHeaders = await _db.PoHeaders
					.Include(ph => ph.Client)
					.Include(ph => ph.PoDetails)
						.ThenInclude(pd => pd.PoDetailReceipts)
						.ThenInclude(pdr => pdr.Putaways)
					.Where(p => poIds.Contains(p.Id))
					.ToListAsync();

				foreach (var poHeader in poHeaders)
				{
					// Expected totals span every line of the header, not only the lines received
					// in this call.
					int totalQuantity = poHeader.PoDetails.Sum(p => p.ExpectedQuantity);
					if (!receiveToStorage)
					{
						// For example, lines expecting 10 and 5 with 12 approved give 12 < 15, so
						// the PO becomes PartiallyReceived; 15 or more marks it Received.
						int approvedTotal = poHeader.PoDetails.SelectMany(p => p.PoDetailReceipts)
							.Sum(pdr => pdr.ApprovalStatus == PoReceiptApprovalStatus.Approved ? pdr.ReceivedQuantity : 0);

						poHeader.Status = totalQuantity <= approvedTotal
							? PoHeaderStatus.Received
							: PoHeaderStatus.PartiallyReceived;
					}
					else
					{
						// Counts putaways from all earlier commits too, so a PO completes once the
						// cumulative putaway quantity reaches the expected total, e.g. 15 of 15.
						int putawayTotal = poHeader.PoDetails.SelectMany(p => p.PoDetailReceipts)
							.SelectMany(pdr => pdr.Putaways)
							.Sum(pa => pa.Quantity);

						// When storage totals fall short, the header status is left unchanged
						// rather than set to partially received.
						if (totalQuantity <= putawayTotal)
						{
							if (appSettings.PerformOrderOperationsFrom == TabletAppType.AdvancedReceivingSingleLocation)
							{
								if (newCompleteHostTrigger != null)
								{
									newCompleteHostTrigger(new()
									{
										PoNumber = poHeader.PoNumber ?? string.Empty,
									});
								}
							}
							else if (legacyCompleteHostTrigger != null)
							{
								legacyCompleteHostTrigger(new()
								{
									PoNumber = poHeader.PoNumber ?? string.Empty,
									BolNumber = poHeader.BolNumber ?? string.Empty,
									HostId = poHeader.HostId ?? string.Empty,
									Vendor = poHeader.VendorName ?? string.Empty,
									CreateDateTime = poHeader.CreateDateTime,
									ClosedDateTime = DateTime.UtcNow,
									PoType = poHeader.PoType,
									CustomField1 = poHeader.CustomField1 ?? string.Empty,
									CustomField2 = poHeader.CustomField2 ?? string.Empty,
									CustomField3 = poHeader.CustomField3 ?? string.Empty,
									CustomField4 = poHeader.CustomField4 ?? string.Empty,
									CustomField5 = poHeader.CustomField5,
									ClientCode = poHeader.Client?.Prefix ?? string.Empty
								});
							}

							// Complete is set after the trigger fires, so the trigger payload
							// never reflects the new status.
							poHeader.Status = PoHeaderStatus.Complete;

							await _db.SaveChangesAsync();
						}
					}

					// Saves each header in turn; an error part-way leaves earlier headers updated.
					await _db.SaveChangesAsync();
				}
			}
		}

		// Only rows whose PO line was found are listed, each with the request row id and received
		// quantity.
		return new ReceivingCommitResponse
		{
			CommittedReceipts = committedReceipts
		};
	}
}
