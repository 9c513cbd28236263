/*
 * Lets the player hold a pointer over a placement zone to mine or place blocks on a grid, earning
 * and spending a block counter shown in a text field. Pressing starts a timed interaction at the
 * grid cell under the mouse: mining if the cell is taken, placing otherwise. Every held frame
 * re-reads the cell, stopping and restarting the interaction when the cell or action changes, and
 * releasing cancels it. Each interaction carries a promise that is completed by the timer or by
 * these checks. Its end state drives indicator events, applies the block change and disposes the
 * timer.
 */
using System;
using System.Collections.Immutable;
using Code.Blocks;
using JetBrains.Annotations;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.PlayUI
{
	public sealed class MinecraftPlayUI : StandardPlayUI
	{
		[SerializeField, NotNull] UIHoldForwarder blockPlacementZone;
		[SerializeField, NotNull] Block blockPrefab;
		[SerializeField, NotNull] BlockActionIndicator miningGridIndicatorPrefab;
		[SerializeField, NotNull] BlockActionIndicator placementGridIndicatorPrefab;

		[SerializeField, NotNull] Text currentBlockAmountText;
		[SerializeField] uint costToPlace = 2;
		[SerializeField] uint blockValue = 1;
		[SerializeField] float blockWidth;
		[SerializeField] float blockHeight;
		[SerializeField] Duration miningTime;
		[SerializeField] Duration placementTime;

		public sealed class Init : StandardPlayUI.Init, IDisposable
		{
			enum BlockInteractionType { Placing, Mining }
			enum BlockInteractionState { Completed, Invalid, Cancelled, Stopped }

			readonly MinecraftPlayUI backing;
			readonly Camera camera;
			readonly BlockActionIndicator miningIndicatorInstance;
			readonly BlockActionIndicator placementIndicatorInstance;
			readonly ImmutableList<Collider2D> allCarColliders;

			readonly IRxRef<uint> currentBlockAmount;
			readonly BlockGridManager blockGridManager;
			readonly DisposableTracker tracker = new DisposableTracker();
			/// <summary>
			/// Holds the latest interaction even after it ends, so the per-frame handler can
			/// compare targets; it is cleared only on release.
			/// </summary>
			Option<BlockInteraction> lastStartedInteractionOpt = Option<BlockInteraction>.None;
			/// <summary>
			/// Handle to the pending delayed completion, disposed by the result handler once an
			/// interaction ends.
			/// </summary>
			IDisposable holdCoroutine = F.emptyDisposable;

			public Init(
				MinecraftPlayUI backing,
				StandardPlayUIConstructorParams parameters,
				Camera camera
				) : base(backing, parameters) {

				this.backing = backing;
				this.camera = camera;
				currentBlockAmount = RxRef.a<uint>(0);

				// Colliders of the car and its children, tested against a target square so that
				// blocks are not placed over the car.
				allCarColliders = parameters.car.GetComponents<Collider2D>().ToImmutableList()
					.AddRange(parameters.car.GetComponentsInChildren<Collider2D>());

				miningIndicatorInstance = backing.miningGridIndicatorPrefab.clone();
				placementIndicatorInstance = backing.placementGridIndicatorPrefab.clone();

				blockGridManager = BlockGridManager.createInstance(backing.blockWidth, backing.blockHeight);
				tracker.track(blockGridManager);

				tracker.track(backing.blockPlacementZone.onHoldEveryFrame.subscribeWhileAlive(backing.gameObject, _ => {
					foreach (var lastBlockInteraction in lastStartedInteractionOpt) {
						var currentMouseGridPos = mousePositionToGridPoint();
						lastBlockInteraction.data.indicatorInstance.transform.position =
							blockGridManager.gridToWorldPos(lastBlockInteraction.data.target);
						var currentActionData = constructActionData(currentMouseGridPos);
						// Moving to another cell stops the old interaction before starting one at
						// the new cell, so the old result handler runs first.
						if (currentActionData.target != lastBlockInteraction.data.target) {
							lastBlockInteraction.tryComplete(BlockInteractionState.Stopped);
							startBlockInteraction(new BlockInteraction(currentActionData));
						} else {
							var actionType = lastBlockInteraction.data.actionType;
							var endState = lastBlockInteraction.completion.value;
							// An interaction that has not ended has no end state and counts as not
							// completed.
							var completed = endState.fold(false, c => c == BlockInteractionState.Completed);
							if (completed) {
								var lastTypeIsMining = actionType == BlockInteractionType.Mining;
								var currentTypeIsMining = currentActionData.actionType == BlockInteractionType.Mining;
								// After a finished mining action the same cell can still hold a
								// block, for example a next block state, so digging continues
								// while the pointer is held; a finished placement is not repeated.
								if (lastTypeIsMining && currentTypeIsMining) {
									startBlockInteraction(new BlockInteraction(currentActionData));
								}
							} else {
								// If the cell switched between taken and free mid-action, the
								// running interaction is ended as Completed.
								if (actionType != currentActionData.actionType) {
									lastBlockInteraction.tryComplete(BlockInteractionState.Completed);
								}

								// A placement is marked Invalid as soon as the car overlaps its
								// square.
								if (actionType == BlockInteractionType.Placing && carIntersectsWithSquare(lastBlockInteraction.data)) {
									lastBlockInteraction.tryComplete(BlockInteractionState.Invalid);
								}
							}
						}
					}
				}));
				// A press starts an interaction at the mouse cell; a release cancels the running
				// one and forgets it.
				tracker.track(backing.blockPlacementZone.isHeldDown.subscribeWhileAlive(backing.gameObject, isHeld => {
					if (isHeld) {
						startBlockInteraction(new BlockInteraction(constructActionData(mousePositionToGridPoint())));
					} else {
						foreach (var interaction in lastStartedInteractionOpt) interaction.tryComplete(BlockInteractionState.Cancelled);
						lastStartedInteractionOpt = Option<BlockInteraction>.None;
					}
				}));

				tracker.track(currentBlockAmount.subscribe(amount => backing.currentBlockAmountText.text = amount.ToString()));
			}

			/// <summary>
			/// With costToPlace 2, a count of 1 cannot place a block and a count of 2 can.
			/// </summary>
			bool canPlaceBlock() => currentBlockAmount.value >= backing.costToPlace;

			bool isSlotMineable(Point2D slot) {
				return blockGridManager.getBlock(slot).fold(false, a => a.canBeMined);
			}

			bool carIntersectsWithSquare(BlockInteractionData data) {
				Vector2 squareCenter = blockGridManager.gridToWorldPos(data.target);
				// The square has the cell size and is centred on the cell's world position; its
				// depth is 0 because the size is a Vector2.
				Bounds squareBounds = new Bounds(squareCenter, new Vector2(backing.blockWidth, backing.blockHeight));
				foreach (Collider2D carCollider in allCarColliders) {
					if (carCollider.bounds.Intersects(squareBounds)) return true;
				}

				return false;
			}

			Point2D mousePositionToGridPoint() {
				var mousePosition = Input.mousePosition;
				// Sets the screen point's z to the camera's distance from z = 0, so the world
				// point lies on that plane; a camera at z -10 gives depth 10.
				var mouseWorldPos = camera.ScreenToWorldPoint(mousePosition.withZ(-camera.transform.position.z));
				return blockGridManager.worldToGridPos(mouseWorldPos);
			}

			BlockActionIndicator getIndicator(BlockInteractionType type) {
				switch (type) {
					case BlockInteractionType.Placing:
						return placementIndicatorInstance;
					case BlockInteractionType.Mining:
						return miningIndicatorInstance;
					default:
						throw new ArgumentOutOfRangeException(nameof(type), type, null);
				}
			}

			Duration getDuration(BlockInteractionType type) {
				switch (type) {
					case BlockInteractionType.Placing:
						return backing.placementTime;
					case BlockInteractionType.Mining:
						return backing.miningTime;
					default:
						throw new ArgumentOutOfRangeException(nameof(type), type, null);
				}
			}

			BlockInteractionData constructActionData(Point2D point) {
				// A taken cell means mining and a free one means placing; the type picks both the
				// indicator and the duration.
				var actionType = blockGridManager.isPositionTaken(point) ? BlockInteractionType.Mining : BlockInteractionType.Placing;
				return new BlockInteractionData(actionType, point, getIndicator(actionType), getDuration(actionType));
			}

			void tryCompleteMining(Point2D target) {
				// Does nothing if the grid has no block at the target. Otherwise the block is
				// destroyed, its next state (if any) is spawned at the same position, and the
				// counter grows by blockValue either way.
				foreach (var block in blockGridManager.getBlock(target)) {
					var nextBlockOpt = block.nextBlockState;
					var pos = block.transform.position;
					UnityEngine.Object.Destroy(block.gameObject);
					foreach (var nextBlock in nextBlockOpt) {
						var newBlock = UnityEngine.Object.Instantiate(nextBlock, pos, Quaternion.identity);
						newBlock.gameObject.SetActive(true);
					}

					currentBlockAmount.value += backing.blockValue;
				}
			}

			void tryCompletePlacing(Point2D target) {
				// Rechecks the cell, since it may have been filled while the timer ran; with a
				// count of 3 and a cost of 2, the count drops to 1.
				if (!blockGridManager.isPositionTaken(target)) {
					backing.blockPrefab.clone(blockGridManager.gridToWorldPos(target), active: true);
					currentBlockAmount.value = currentBlockAmount.value.addClamped(-(int) backing.costToPlace);
				}
			}

			void startBlockInteraction(BlockInteraction blockInteraction) {
				foreach (BlockInteraction lastStartedInteraction in lastStartedInteractionOpt) {
					// A still-running previous interaction is cancelled here, which also runs its
					// result handler, and the event is logged as an error.
					if (!lastStartedInteraction.completion.isCompleted) {
						lastStartedInteraction.tryComplete(BlockInteractionState.Cancelled);
						Log.d.error("Tried to start a new block interaction while the previous one was still running");
					}
				}

				Fn<BlockInteractionData, bool> canStartInteraction = data => {
					switch (data.actionType) {
						case BlockInteractionType.Placing: {
							return canPlaceBlock() && !carIntersectsWithSquare(blockInteraction.data);
						}
						case BlockInteractionType.Mining: {
							return isSlotMineable(data.target);
						}
						default:
							throw new ArgumentOutOfRangeException();
					}
				};

				// Registered before any completion so that the handler also runs for an
				// interaction found invalid right away.
				blockInteraction.completion.onComplete(endState => handleBlockInteractionResult(blockInteraction.data, endState));

				if (canStartInteraction(blockInteraction.data)) {
					blockInteraction.data.indicatorInstance.invokeEvents(BlockActionIndicator.ActionState.Started);
					// The timer completes the interaction after its duration; the returned handle
					// is kept so the result handler can dispose it.
					holdCoroutine = ASync.WithDelay(
						blockInteraction.data.durationUntilComplete.seconds,
						() => blockInteraction.tryComplete(BlockInteractionState.Completed),
						backing
					);
				} else {
					blockInteraction.tryComplete(BlockInteractionState.Invalid);
				}

				// Stored even when invalid, so the same cell is not retried each frame until the
				// pointer moves to another cell or is pressed again.
				lastStartedInteractionOpt = (blockInteraction).some();
			}

			void handleBlockInteractionResult(BlockInteractionData data, BlockInteractionState endState) {
				// Every end state fires the matching indicator event; only Completed changes the
				// grid and the counter.
				data.indicatorInstance.invokeEvents(interactionStateToAction(endState));
				if (endState == BlockInteractionState.Completed) {
					switch (data.actionType) {
						case BlockInteractionType.Placing: {
							tryCompletePlacing(data.target);
							break;
						}
						case BlockInteractionType.Mining: {
							tryCompleteMining(data.target);
							break;
						}
						default:
							throw new ArgumentOutOfRangeException();
					}
				}

				holdCoroutine.Dispose();
			}

			static BlockActionIndicator.ActionState interactionStateToAction(BlockInteractionState state) {
				switch (state) {
					case BlockInteractionState.Completed:
						return BlockActionIndicator.ActionState.Completed;
					case BlockInteractionState.Invalid:
						return BlockActionIndicator.ActionState.Invalid;
					case BlockInteractionState.Cancelled:
						return BlockActionIndicator.ActionState.Cancelled;
					case BlockInteractionState.Stopped:
						return BlockActionIndicator.ActionState.Stopped;
					default:
						throw new ArgumentOutOfRangeException(nameof(state), state, null);
				}
			}

			/// <summary>
			/// Disposes the grid manager and the subscriptions tracked in the constructor.
			/// </summary>
			public void Dispose() => tracker.Dispose();

			struct BlockInteractionData
			{
				public readonly BlockInteractionType actionType;
				public readonly Point2D target;
				public readonly BlockActionIndicator indicatorInstance;
				public readonly Duration durationUntilComplete;

				public BlockInteractionData(BlockInteractionType actionType, Point2D target, BlockActionIndicator indicatorInstance, Duration durationUntilComplete) {
					this.actionType = actionType;
					this.target = target;
					this.indicatorInstance = indicatorInstance;
					this.durationUntilComplete = durationUntilComplete;
				}
			}

			/// <summary>
			/// Pairs an action's data with a future whose value is its end state; tryComplete
			/// passes a state to the promise behind that future.
			/// </summary>
			struct BlockInteraction
			{
				public readonly BlockInteractionData data;
				public readonly Future<BlockInteractionState> completion;

				readonly Promise<BlockInteractionState> completionStatePromise;

				public BlockInteraction(BlockInteractionData data) {
					this.data = data;
					completion = Future<BlockInteractionState>.async(out completionStatePromise);
				}

				public bool tryComplete(BlockInteractionState blockInteractionState) => completionStatePromise.tryComplete(blockInteractionState);
			}
		}
	}
}
