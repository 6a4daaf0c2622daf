/*
 * Runs one round of a number-chaining board game as a MonoBehaviour. Init builds the Table from
 * LevelData. Update turns presses of mouse button 0 into a chain of neighbouring cells whose
 * values differ by one, and HandleConnection resolves a released chain: score, goals, apples
 * sliding along the board, refills, blaster and bomb spawning, and the final win, fail or
 * out-of-moves check. The shuffle, hammer and joker powerups use the same input loop and resolve
 * when the button is released. The counter connectionsInProgress links these coroutines: each busy
 * step raises it, and only the step that brings it back to zero finishes the move and re-enables
 * input.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameMode : MonoBehaviour
{
	/// <summary>
	/// Board of Number cells indexed [i, j], where i runs below size.dimensions.y and j below
	/// size.dimensions.x; Init creates it anew and Deinit returns its cells to NumberPool.
	/// </summary>
	public Table table;
	/// <summary>
	/// Cells of the chain being dragged, in drag order; a closed loop ends with its first cell
	/// again, so the first and last entries are then the same object.
	/// </summary>
	protected List<Number> playerConnection = new List<Number>();
	/// <summary>
	/// Level being played, set at the start of Init and read by nearly every method for sizes,
	/// number range, goals and mode.
	/// </summary>
	protected LevelData levelData;

	/// <summary>
	/// True from the end of board building in Init until GameOver starts; Update does nothing while
	/// it is false, and GameOver uses it to run only once.
	/// </summary>
	protected bool inited;

	protected bool isFirst;
	protected int score;
	public int ReviveCount;
	/// <summary>
	/// Filled by GameOver and read through GetResult once the state switches to results.
	/// </summary>
	protected Result result;
	
	/// <summary>
	/// Per-round copies of the level goals made in OnBeforeInit; their value fields grow during
	/// play while the level's own goal list stays untouched.
	/// </summary>
	public List<LevelData.LevelGoal> goals;
	
	/// <summary>
	/// Moves left; lowered only by open normal chains in Conn_DecreaseMoveCount and raised by
	/// AddMoves.
	/// </summary>
	private int moves;
	/// <summary>
	/// Count of committed normal chains, loops included; tutorial steps are keyed by it and
	/// IsStarted reports whether it is above zero.
	/// </summary>
	private int playerMoves;
	private int _connectionsInProgress;
	
	/// <summary>
	/// Public counter that HandleConnection polls, waiting for it to reach zero before finishing a
	/// normal move.
	/// </summary>
	public int bombExplosionsInProgress;
	
	/// <summary>
	/// Gate for all board input in Update; HandleConnection clears it at its start and sets it
	/// again only after a move fully settles.
	/// </summary>
	public bool isUserInputEnabled;
	
	/// <summary>
	/// Closed loops made this round, reported in the level-completed analytics.
	/// </summary>
	private int numLoops;
	
	/// <summary>
	/// Starts true in Init and is cleared when a powerup is used or moves are added, which makes
	/// GameOver log the round as assisted.
	/// </summary>
	private bool needToSendScoreAnalitics = true;
	/// <summary>
	/// Number of columns, counted back from the last column, that blasters may spawn in on
	/// challenge boards; set in UpdateScreenOffset.
	/// </summary>
	private int longLevelCurrentHeight;
	
	private GUI_Ingame gui;
	
	/// <summary>
	/// Generators for specials that appear during play, built in OnInited from each item's
	/// countLater; ChangeNumber, the bomb pass and the apple pass draw from them.
	/// </summary>
	private List<SpecialItemToGenerate> specialItemsToGenerate = new List<SpecialItemToGenerate>();
	
	/// <summary>
	/// Time of the last input or move, used to decide when the idle hint appears.
	/// </summary>
	private float timeLastPlayerAction;
	/// <summary>
	/// Cell that starts a valid pair, picked by HasAvailableConnection and highlighted after idle
	/// time; it stays the same until cleared on release or by a board-changing powerup.
	/// </summary>
	private Number randomHighlightedNumber;
	/// <summary>
	/// When set, OnPlayerConnectionChanged dims cells that cannot extend the chain or are off the
	/// tutorial path.
	/// </summary>
	private bool needToHelperFade;
	private bool needToHelperFadeGoodNumber;
	/// <summary>
	/// Set by code outside this class to mark a powerup tutorial; all three are reset in Init and
	/// after a powerup is used, and while any is set OnInited skips the auto shuffle.
	/// </summary>
	public bool HasTutorialShuffle;
	public bool HasTutorialHammer;
	public bool HasTutorialJoker;
	
	/// <summary>
	/// Roulette weights for number values, one per value from minNumber upward; they sum to 1 after
	/// each reset and after each draw.
	/// </summary>
	private float[] numberWeights;
	private bool needBalanceNumbers;
	
	/// <summary>
	/// Move index whose tutorial path was last shown, so the same path is not set up twice;
	/// OnInited treats 999 as "show no path".
	/// </summary>
	[HideInInspector]
	public int lastShowedMove = -1;
	
	/// <summary>
	/// Cells the player must trace in this exact order; null means no fixed path, and then
	/// CanConnectThem uses the normal rule.
	/// </summary>
	public List<CellIndex> actualTutorialFixConnection = new List<CellIndex>();
	
	/// <summary>
	/// Outcome tracked during play: none while the round goes on, and set to success or a fail
	/// reason by HandleConnection or DoAutoShuffle.
	/// </summary>
	private eGameOverState gameOverState;
	/// <summary>
	/// Powerup modes; Update checks shuffle, then hammer, then joker, and OnPowerupNumberTapped or
	/// OnPowerupCancelled clears all three.
	/// </summary>
	public bool isShuffling;
	public bool isHammering;
	public bool isJokering;
	
	/// <summary>
	/// Length of the last normal chain, kept until the closing step of HandleConnection hands it to
	/// Conn_CreateBlasters and resets it to 0.
	/// </summary>
	private int lastNormalConnectionLength;
	/// <summary>
	/// Blaster chains resolved within one busy period; it picks the combo message and returns to 0
	/// when connectionsInProgress does.
	/// </summary>
	private int blasterConnectionCount;
	
	/// <summary>
	/// How a group of cells came to be cleared; HandleConnection uses it to choose scoring, sounds,
	/// refills and which follow-up steps run.
	/// </summary>
	public enum eConnectionType
	{
		normal,
		powerup_hammer,
		helper_blast_round,
		helper_blast_line,
		bomb_explosion
	}
	
	
	public LevelData GetLevelData()
	{
		return levelData;
	}
	
	public bool IsInited()
	{
		return inited;
	}
	
	public int GetScore()
	{
		return score;
	}
	
	public Result GetResult()
	{
		return result;
	}

	public int GetMoves()
	{
		return moves;
	}
	
	/// <summary>
	/// Counts busy steps. HandleConnection, DoAutoShuffle and OnPowerupSelected raise it, and only
	/// the HandleConnection call that brings it back to zero runs the closing block. Update's
	/// helper-fade logic treats any nonzero value as busy, and AddMoves forces it to 0. Each set is
	/// written to the log.
	/// </summary>
	[HideInInspector]
	public int connectionsInProgress
	{
		set{
			_connectionsInProgress = value;
			Debug.Log ("setConnectionProgressCount - " + value);
		}
		get {
			return _connectionsInProgress;
		}
	}
	
	/// <summary>
	/// Builds a challenge level with apple goals from a seed derived from levelNumber, so the same
	/// number always gives the same layout, then reseeds Unity's global random from the clock.
	/// </summary>
	public static LevelData GenerateDailyAppleLevelData(int levelNumber)
	{
		// The seed must be set before the first Random call; any added or reordered Random call
		// changes every later value, and so the layout, for all level numbers.
		Random.seed = 12345 + levelNumber;
		
		LevelData levelData = new LevelData();
		levelData.name = "daily_powerup_apple";
		levelData.mode = LevelData.eModeType.challenge;
		// x is the column count, a fraction between 0.7 and 0.95 of Table.MAX_SIZE_Y truncated to
		// an integer; y is the row count, 3 or 4, since the integer Random.Range excludes its
		// upper bound.
		levelData.tableSize = new Vector2((int)(Table.MAX_SIZE_Y * Random.Range(0.7f, 0.95f)), Random.Range(3, 5));
		levelData.minNumber = Random.Range(0, 5);
		// Values span 4 or 5 numbers above minNumber, capped at 9; for example minNumber 4 with an
		// offset of 4 gives 4..8, and minNumber 4 with offset 4 never passes 9.
		levelData.maxNumber = Mathf.Min(levelData.minNumber + Random.Range(3, 5), 9);
		// Four rows ask for 2 apples and three rows for 1.
		levelData.goals = new List<LevelData.LevelGoal>(new LevelData.LevelGoal[]{
				new LevelData.LevelGoal(LevelData.LevelGoal.eType.CollectApple, levelData.tableSize.y % 2f == 0f ? 2 : 1)
			});
		// For example a roll of 9, 20 columns and 2 apples gives 9 + 5 + 10 = 24 moves.
		levelData.moves = Random.Range(6, 13) + (int)levelData.tableSize.x / 4 + levelData.goals[0].target*5;
		levelData.starScoreLimits = new List<int>(new int[]{2000, 5000, 10000});
		levelData.specialItems = null;
		levelData.maxScore = levelData.starScoreLimits[levelData.starScoreLimits.Count-1];
		levelData.isLockedLevelData = false;
		
		levelData.specialItems = null;
		
		levelData.startTableSettings = new Dictionary<CellIndex, LevelData.StartTableData>();
		
		// Apples start in column 0 on rows 1 up to the apple count, so they are placed before any
		// wall and always get their cells.
		for(int i=0;i < levelData.goals[0].target;i++)
		{
			levelData.startTableSettings.Add(new CellIndex(1+i, 0), new LevelData.StartTableData(0, Number.eSpecial.falling_item, 0));
		}
		
		// Each column of row 0 becomes a wall with 5% chance, unless an apple already holds that
		// cell.
		for(int i=0;i < levelData.tableSize.x;i++)
		{
			if(Random.value < 0.05f && !levelData.startTableSettings.ContainsKey(new CellIndex(0, i)))
				levelData.startTableSettings.Add(new CellIndex(0, i), new LevelData.StartTableData(0, Number.eSpecial.wall, 0));
		}
		
		// The same 5% wall roll runs along the last row.
		for(int i=0;i < levelData.tableSize.x;i++)
		{
			if(Random.value < 0.05f && !levelData.startTableSettings.ContainsKey(new CellIndex((int)levelData.tableSize.y-1, i)))
				levelData.startTableSettings.Add(new CellIndex((int)levelData.tableSize.y-1, i), new LevelData.StartTableData(0, Number.eSpecial.wall, 0));
		}
		
		// A full row-spanning band of destructible_2 cells goes at a random column from 5 up to
		// two before the last; cells already holding an apple or wall keep it.
		int wallI0 = Random.Range(5, (int)levelData.tableSize.x-1);
		for(int i=0;i < levelData.tableSize.y;i++)
		{
			if(!levelData.startTableSettings.ContainsKey(new CellIndex(i, wallI0)))
				levelData.startTableSettings.Add(new CellIndex(i, wallI0), new LevelData.StartTableData(-1, Number.eSpecial.destructible_2, 0));
		}
		
		// Half the levels get a second band of destructible_1 cells, which may land on the same
		// column as the first and then only fills its gaps.
		if(Random.value < 0.5f)
		{
			int wallI1 = Random.Range(5, (int)levelData.tableSize.x-1);
			for(int i=0;i < levelData.tableSize.y;i++)
			{
				if(!levelData.startTableSettings.ContainsKey(new CellIndex(i, wallI1)))
					levelData.startTableSettings.Add(new CellIndex(i, wallI1), new LevelData.StartTableData(-1, Number.eSpecial.destructible_1, 0));
			}
		}
		
		// Reseeds from the truncated play time so later random calls in the game no longer follow
		// the level seed.
		Random.seed = (int)Time.time;
		
		return levelData;
	}
	
	/// <summary>
	/// Hides every pooled connector so no stale line from an earlier round stays visible.
	/// </summary>
	void Awake()
	{
		ClearConnectionPool();
	}
	
	/// <summary>
	/// Returns the first inactive connector in the shared pool, or null when all are in use.
	/// </summary>
	GameObject GetConnectionFromPool()
	{
		for(int i=0;i < Gamelogic.Instance.connections.Length;i++)
		{
			if(!Gamelogic.Instance.connections[i].activeSelf)
			{
				return Gamelogic.Instance.connections[i];
			}
		}
		return null;
	}
	
	void ClearConnectionPool()
	{
		for(int i=0;i < Gamelogic.Instance.connections.Length;i++)
		{
			Gamelogic.Instance.connections[i].SetActive(false);
		}
	}
	
	/// <summary>
	/// Shows one pooled connector line between two cells: centred halfway between them at z 5,
	/// stretched to their distance and turned by the cells' relative position. When the pool is
	/// empty the segment is simply not drawn.
	/// </summary>
	void AddConnectionTo(Number n1, Number n2)
	{
		GameObject obj = GetConnectionFromPool();
		if(obj == null)
			return;
		obj.SetActive(true);
		Vector3 pos1 = n1.transform.position;
		Vector3 pos2 = n2.transform.position;
		// For example cells at (0,0,0) and (100,100,0) put the line at (50,50,5) with length about
		// 141.
		Vector3 pos = (pos1+ pos2) / 2;
		pos.z = 5;
		obj.transform.position = pos;
		// Same i gives 90 degrees, same j gives 0, and diagonals give plus or minus 45 by the
		// signs of the i and j steps; for example n1 at (3,4) and n2 at (2,5) take the i-greater,
		// j-smaller branch and get 45.
		if(n1.cell.i == n2.cell.i)	//vertikalis
		{
			obj.transform.rotation = Quaternion.Euler(0, 0, 90);
		}else if(n1.cell.j == n2.cell.j)	//horizontalis
		{
			obj.transform.rotation = Quaternion.Euler(0, 0, 0);
		}else if(n1.cell.i > n2.cell.i)	//fenti
		{
			if(n1.cell.j > n2.cell.j)
			{
				obj.transform.rotation = Quaternion.Euler(0, 0, -45);
			}else
			{
				obj.transform.rotation = Quaternion.Euler(0, 0, 45);
			}
		}else	//lenti
		{
			if(n1.cell.j > n2.cell.j)
			{
				obj.transform.rotation = Quaternion.Euler(0, 0, 45);
			}else
			{
				obj.transform.rotation = Quaternion.Euler(0, 0, -45);
			}
		}
		// Width is tied to the table's number scale, so lines stay in proportion on boards of
		// different sizes.
		obj.transform.localScale = new Vector3(Vector3.Distance(pos1, pos2), 5 * table.GetNumberScale(), 1);
	}
	
	int GetNumberValue(CellIndex cell)
	{
		return table.GetNumber(cell).numValue;
	}
	
	/// <summary>
	/// Pushes to the goal display what the current chain would add to each goal type, computed by
	/// SumConnection; passing null zeroes every display, the Loop goal included.
	/// </summary>
	void SetGUIGoalsSum(List<Number> connection)
	{
		if(connection != null)
		{
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CountTo, SumConnection(LevelData.LevelGoal.eType.CountTo, connection));
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CollectApple, SumConnection(LevelData.LevelGoal.eType.CollectApple, connection));
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CollectBlaster, SumConnection(LevelData.LevelGoal.eType.CollectBlaster, connection));
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CollectNumber0, SumConnection(LevelData.LevelGoal.eType.CollectNumber0, connection));
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CollectNumber1, SumConnection(LevelData.LevelGoal.eType.CollectNumber1, connection));
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CollectNumber2, SumConnection(LevelData.LevelGoal.eType.CollectNumber2, connection));
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CollectNumber3, SumConnection(LevelData.LevelGoal.eType.CollectNumber3, connection));
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CollectNumber4, SumConnection(LevelData.LevelGoal.eType.CollectNumber4, connection));
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CollectNumber5, SumConnection(LevelData.LevelGoal.eType.CollectNumber5, connection));
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CollectNumber6, SumConnection(LevelData.LevelGoal.eType.CollectNumber6, connection));
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CollectNumber7, SumConnection(LevelData.LevelGoal.eType.CollectNumber7, connection));
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CollectNumber8, SumConnection(LevelData.LevelGoal.eType.CollectNumber8, connection));
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CollectNumber9, SumConnection(LevelData.LevelGoal.eType.CollectNumber9, connection));
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.DestroyWalls, SumConnection(LevelData.LevelGoal.eType.DestroyWalls, connection));
		}else
		{
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CountTo, 0);
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CollectApple, 0);
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CollectBlaster, 0);
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CollectNumber0, 0);
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CollectNumber1, 0);
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CollectNumber2, 0);
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CollectNumber3, 0);
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CollectNumber4, 0);
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CollectNumber5, 0);
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CollectNumber6, 0);
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CollectNumber7, 0);
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CollectNumber8, 0);
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.CollectNumber9, 0);
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.DestroyWalls, 0);
			gui.SetTargetConnectionSum(LevelData.LevelGoal.eType.Loop, 0);
		}
	}

	/// <summary>
	/// Counts what a chain would add to one goal type without changing the board. Blasters in the
	/// chain pull in the cells they would blast by recursion with level+1, and each Number's
	/// isCountedNow flag keeps any cell from counting twice. Only the level-0 call clears the flags
	/// across the whole table, so recursive calls must not clear them. Example for CountTo: a chain
	/// 3,4,5 of plain scoring cells returns 12.
	/// </summary>
	int SumConnection(LevelData.LevelGoal.eType type, List<Number> conn, int level=0)
	{
		// Works on a deduplicated copy so that the repeated first cell of a closed loop counts
		// once and the caller's list is not changed.
		List<Number> connection = new List<Number>(conn);
		Util.RemoveDuplicates(connection);
		
		int sum = 0;
		foreach(Number n in connection)
		{
			// A cell already counted earlier in this pass, directly or through a blast, is
			// skipped.
			bool alreadyClready = n.isCountedNow;
			if(alreadyClready)
			{
				continue;
			}
			
			// Inside a blast (level above 0) an uncounted destructible_1 cell that gives no score
			// still counts as one wall for DestroyWalls.
			if(!n.CanAddScore() && type == LevelData.LevelGoal.eType.DestroyWalls && level > 0 && !n.isCountedNow && n.HasSpecial(Number.eSpecial.destructible_1))
			{
				n.isCountedNow = true;
				sum++;
			}
			
			n.isCountedNow = true;
			if(n.CanAddScore())
			{
				if(type == LevelData.LevelGoal.eType.CountTo)
				{
					sum += n.numValue;
				}
				if(type == LevelData.LevelGoal.eType.CollectBlaster && n.IsBlaster())
				{
					sum++;	
				}
				if((type == LevelData.LevelGoal.eType.CollectNumber0 && n.numValue == 0)
				|| (type == LevelData.LevelGoal.eType.CollectNumber1 && n.numValue == 1)
				|| (type == LevelData.LevelGoal.eType.CollectNumber2 && n.numValue == 2)
				|| (type == LevelData.LevelGoal.eType.CollectNumber3 && n.numValue == 3)
				|| (type == LevelData.LevelGoal.eType.CollectNumber4 && n.numValue == 4)
				|| (type == LevelData.LevelGoal.eType.CollectNumber5 && n.numValue == 5)
				|| (type == LevelData.LevelGoal.eType.CollectNumber6 && n.numValue == 6)
				|| (type == LevelData.LevelGoal.eType.CollectNumber7 && n.numValue == 7)
				|| (type == LevelData.LevelGoal.eType.CollectNumber8 && n.numValue == 8)
				|| (type == LevelData.LevelGoal.eType.CollectNumber9 && n.numValue == 9))
				{
					sum++;	
				}	
				
				// For cells chained directly, the four orthogonal neighbours holding
				// destructible_1 each count once as a wall; diagonal cells are skipped by the i ==
				// 0 || j == 0 test.
				if(type == LevelData.LevelGoal.eType.DestroyWalls && level == 0)
				{
					for(int i=-1;i <= 1;i++) {
						for(int j=-1;j <= 1;j++) {
							int ii = n.cell.i+i;
							int jj = n.cell.j+j;
							if(ii >= 0 && ii < table.size.dimensions.y && jj >= 0 && jj < table.size.dimensions.x)
							{
								// When i and j are both 0 this is the cell itself, which is
								// already flagged counted and so adds nothing.
								if(i == 0 || j == 0)
								{
									Number n1 = table.numbers[ii, jj];
									if(!n1.isCountedNow && n1.HasSpecial(Number.eSpecial.destructible_1))
									{
										sum++;
										n1.isCountedNow = true;
									}
								}
							}
						}
					}
				}
				
				// Collects the cells this cell's blaster would hit so they can be counted by
				// recursion.
				List<Number> blasting = new List<Number>();
				if(n.HasSpecial(Number.eSpecial.blaster_round))
				{
					for(int i=-1;i <= 1;i++) {
						for(int j=-1;j <= 1;j++) {
							int ii = n.cell.i+i;
							int jj = n.cell.j+j;
							if(ii >= 0 && ii < table.size.dimensions.y && jj >= 0 && jj < table.size.dimensions.x)
							{
								Number n1 = table.numbers[ii, jj];
								if(!n1.isCountedNow && n1.CanBeBlasted())
								{
									blasting.Add(n1);
								}
							}
						}
					}
				}else
				{
					// The horizontal and cross blasters walk along i, holding column j fixed, in
					// both directions from the blaster out to the board edge; the vertical and
					// cross blasters walk along j the same way. A distance of 0 includes the
					// blaster itself, which is already counted and is skipped in the recursion.
					if(n.HasSpecial(Number.eSpecial.blaster_hor) || n.HasSpecial(Number.eSpecial.blaster_cross))
					{
						for(int i=0;i < table.size.dimensions.y;i++)
						{
							int ii = n.cell.i+i;
							if(ii >= 0 && ii < table.size.dimensions.y)
							{
								Number n1 = table.numbers[ii, n.cell.j];
								if(!n1.isPlayedNow && n1.CanBeBlasted())
								{
									blasting.Add(n1);
								}
							}
							
							ii = n.cell.i-i;
							if(ii >= 0 && ii < table.size.dimensions.y)
							{
								Number n1 = table.numbers[ii, n.cell.j];
								if(!n1.isPlayedNow && n1.CanBeBlasted())
								{
									blasting.Add(n1);
								}
							}
						}
					}
					if(n.HasSpecial(Number.eSpecial.blaster_vert) || n.HasSpecial(Number.eSpecial.blaster_cross))
					{
						for(int i=0;i < table.size.dimensions.x;i++)
						{
							int jj = n.cell.j+i;
							if(jj >= 0 && jj < table.size.dimensions.x)
							{
								Number n1 = table.numbers[n.cell.i, jj];
								if(!n1.isPlayedNow && n1.CanBeBlasted())
								{
									blasting.Add(n1);
								}
							}
							
							jj = n.cell.j-i;
							if(jj >= 0 && jj < table.size.dimensions.x)
							{
								Number n1 = table.numbers[n.cell.i, jj];
								if(!n1.isPlayedNow && n1.CanBeBlasted())
								{
									blasting.Add(n1);
								}
							}
						}
					}
				}
				// Recursion ends because each blasted cell is flagged counted before its own
				// blasts are followed.
				if(blasting.Count > 0)
				{
					sum += SumConnection(type, blasting, level+1);
				}
			}
		}
		
		// Resets the flags so the next SumConnection call starts clean; only the outermost call
		// does this.
		if(level == 0)
		{
			for(int i=0;i < table.size.dimensions.y;i++) {
				for(int j=0;j < table.size.dimensions.x;j++) {
					table.numbers[i, j].isCountedNow = false;	
				}
			}
		}
		
		return sum;
	}
	
	/// <summary>
	/// Refreshes every cell's selected state and helper dimming after the chain or mode changes,
	/// then shows the loop hint and length flashes and updates the chain length on the GUI. It
	/// scans the whole board on each call.
	/// </summary>
	public void OnPlayerConnectionChanged()
	{
		CellIndex cell = new CellIndex(0, 0);
		Number n;
		for(int i=0;i < table.size.dimensions.y;i++) {
			for(int j=0;j < table.size.dimensions.x;j++) {
				cell.i = i;
				cell.j = j;
				n = table.GetNumber(cell);
				if(playerConnection.Contains(n))
				{
					n.Select();
					n.SelectEffect(cell);
				}else
				{
					n.DeSelect();
					n.DeselectEffect(cell);
				}			
				bool needFade = false;
				// With nothing in progress, the tutorial path wins: cells off the path are dimmed
				// and the first path cell is highlighted. Without a path, dimming applies only
				// when helper fade is on and the chain began at the hinted cell, and then it dims
				// cells that cannot follow the last chain cell.
				if(connectionsInProgress == 0)
				{
					if(actualTutorialFixConnection != null)
					{
						needFade = !actualTutorialFixConnection.Contains(n.cell);	
						if(n.cell.Equals(actualTutorialFixConnection[0]))
						{
							n.Highlight(true);
						}
					}else if(needToHelperFade)
					{
						if(playerConnection.Count > 0 && playerConnection[0] == randomHighlightedNumber)
						{
							Number n1 = playerConnection[playerConnection.Count-1];
							needFade = !CanConnectThem(table.numbers[i, j], n1) && !playerConnection.Contains(n);
						}
					}
				}else
				{
					// While busy, which includes a selected powerup, hammer mode dims cells that
					// cannot start a chain or cannot be hammered.
					if(isHammering)
					{
						needFade = !CanConnectThem(n, null) || !n.CanBeHammered();
					}
				}
				n.SetHelperFade(needFade);
			}
		}
		// Shows the loop hint once the chain has more than 3 cells and its ends are neighbours
		// that could close it; tutorial paths are ignored for this test, and only levels with
		// levelMapId above 9 show it.
		if(playerConnection.Count > 3 && CanConnectThem(playerConnection[0], playerConnection[playerConnection.Count-1], true) && levelData.levelMapId > 9)
		{
			playerConnection[0].CreateLoopHelperEffect();
		}
		
		CheckForPossibleFlashes();
		
		// The length display is skipped on level index 0 and while a move resolves.
		if(levelData.levelIdx > 0 && connectionsInProgress == 0)
			gui.SetConnectionLength(playerConnection.Count);
	}
	
	/// <summary>
	/// Gives feedback on the chain as drawn: a white flash when it closes a loop, and a coloured
	/// flash and GUI arc when its length exactly equals one of the three bonus lengths, so each
	/// flash fires once as the chain passes that length.
	/// </summary>
	void CheckForPossibleFlashes()
	{
		// The last entry of a closed loop is the first cell again, so the loop stops one short to
		// avoid flashing that cell twice.
		if(playerConnection.Count > 2 && playerConnection[0] == playerConnection[playerConnection.Count-1])	//gyuruzik
		{
			for(int i=0;i < playerConnection.Count-1;i++)
			{
				Number n = playerConnection[i];
				n.FlashSelectionVisual(Color.white, 3, 15);
			}
			StartCoroutine(FlashSelectionVisual_Co(Color.white, 3, 15));
		}
		
		// Length flashes wait until the blaster tutorial has been shown, and are held back on map
		// 19 while its tutorial path is active.
		if(!User.TutorialBlasterShown)
		{
			return;
		}
		
		if(levelData.levelMapId == 19 && actualTutorialFixConnection != null)
		{
			return;
		}
		
		if(playerConnection.Count == GameDatas.CONNECTION_BONUS_LENGTH_1)
		{
			foreach(Number n in playerConnection)
			{
				n.FlashSelectionVisual(Gamelogic.Instance.LongChainIndicatorColorLvl1, 2, 10);
			}
			StartCoroutine(FlashSelectionVisual_Co(Gamelogic.Instance.LongChainIndicatorColorLvl1, 2, 10));
			GUI2D.Instance.guiIngame.FlashConnectionArc1();
		}else if(playerConnection.Count == GameDatas.CONNECTION_BONUS_LENGTH_2) 
		{
			foreach(Number n in playerConnection)
			{
				n.FlashSelectionVisual(Gamelogic.Instance.LongChainIndicatorColorLvl2, 2, 10);
			}
			StartCoroutine(FlashSelectionVisual_Co(Gamelogic.Instance.LongChainIndicatorColorLvl2, 2, 10));
			GUI2D.Instance.guiIngame.FlashConnectionArc2();
		}else if(playerConnection.Count == GameDatas.CONNECTION_BONUS_LENGTH_3)
		{
			foreach(Number n in playerConnection)
			{
				n.FlashSelectionVisual(Gamelogic.Instance.LongChainIndicatorColorLvl3, 2, 10);
			}
			StartCoroutine(FlashSelectionVisual_Co(Gamelogic.Instance.LongChainIndicatorColorLvl3, 2, 10));
			GUI2D.Instance.guiIngame.FlashConnectionArc3();
		}
	}
	
	/// <summary>
	/// Pulses every pooled connector's vertex colour from the outline colour to nCol and back,
	/// iterations times. t moves by Time.deltaTime * speed per frame, so at speed 15 each half
	/// pulse lasts about 1/15 of a second. The colour is reset at the end; inactive connectors
	/// change too.
	/// </summary>
	IEnumerator FlashSelectionVisual_Co(Color nCol, int iterations, float speed)
	{
		Color oCol = Gamelogic.Instance.numberSelectOutline;
		for(int i=0;i < iterations;i++)
		{
			// The fade runs one step per frame, so its length depends on speed, not on the frame
			// rate.
			for(float t=0;t < 1;t+= Time.deltaTime*speed)
			{	
				for(int j=0;j < Gamelogic.Instance.connections.Length;j++)
				{
					Util.SetVertexColor(Gamelogic.Instance.connections[j].GetComponent<MeshRenderer>(), Color.Lerp(oCol, nCol, t));
				}		
				yield return 0;
			}
			for(float t=1;t > 0;t-= Time.deltaTime*speed)
			{
				for(int j=0;j < Gamelogic.Instance.connections.Length;j++)
				{
					Util.SetVertexColor(Gamelogic.Instance.connections[j].GetComponent<MeshRenderer>(), Color.Lerp(oCol, nCol, t));
				}
				yield return 0;
			}
		}
		// Leaves all connectors at exactly the outline colour, since the down fade can stop just
		// above 0.
		for(int j=0;j < Gamelogic.Instance.connections.Length;j++)
		{
			Util.SetVertexColor(Gamelogic.Instance.connections[j].GetComponent<MeshRenderer>(), oCol);
		}
	}
	
	/// <summary>
	/// Coroutine that loads a level: it resets per-round state, waits for the start popup flow in
	/// OnBeforeInit, then builds and fills the table one cell per frame, sets inited and runs
	/// OnInited. The board is built only if the game is still in the ingame state after the popup.
	/// </summary>
	public IEnumerator Init(LevelData _levelData)
	{
		levelData = _levelData;
		Debug.Log("Load level - " + levelData.name);
		needToSendScoreAnalitics = true;
		
		gui = GUI2D.Instance.guiIngame;
		gui.Init();
		gui.SetPowerUpCounts();
		HasTutorialShuffle = false;
		HasTutorialHammer = false;
		HasTutorialJoker = false;
		
		isFirst = Gamelogic.Instance.IsFirstPlay();
		
		// OnBeforeInit can end in OnIngameStartClose, which switches to the menu state; the state
		// check below then skips building the board.
		yield return StartCoroutine(OnBeforeInit());

		User.SessionPlayCount++;
		
		if(Gamelogic.Instance.state == Gamelogic.eState.ingame)
		{
			table = new Table(levelData.tableSize, 150);
			UpdateScreenOffset(true);

			Dictionary<CellIndex, LevelData.StartTableData> tableStartSettings;
			// Works on a copy so the randomly placed specials below do not end up in the level
			// data.
			if(levelData.startTableSettings != null)
			{
				tableStartSettings = new Dictionary<CellIndex, LevelData.StartTableData>(levelData.startTableSettings);
			}else
			{
				tableStartSettings = new Dictionary<CellIndex, LevelData.StartTableData>();	
			}
			if(levelData.specialItems != null)
			{
				foreach(LevelData.LevelSpecialItem spec in levelData.specialItems)
				{
					// Each start item gets up to 100 random cells and takes the first free one; if
					// all 100 tries hit taken cells that item is dropped.
					for(int i=0;i < spec.countAtStart;i++)
					{
						for(int j=0;j < 100;j++)
						{
							CellIndex tmpCell;
							// Apples start only in the first third of the columns, j below x / 3,
							// so they have room to travel toward the last column.
							if(spec.special == Number.eSpecial.falling_item)
							{
								tmpCell = new CellIndex(Random.Range(0, (int) table.size.dimensions.y), Random.Range(0, (int) table.size.dimensions.x / 3));
							}else
							{
								tmpCell = new CellIndex(Random.Range(0, (int) table.size.dimensions.y), Random.Range(0, (int) table.size.dimensions.x));
							}
							if(!tableStartSettings.ContainsKey(tmpCell))
							{
								tableStartSettings.Add(tmpCell, new LevelData.StartTableData(-1, spec.special, 0));
								break;
							}
						}
					}
				}
			}
			

			// Weighted drawing keeps the starting values spread out; GetRandomNumber lowers a
			// value's weight each time it is drawn.
			SetNumbersBalancing(true);
			for(int i=0;i < table.size.dimensions.y;i++) {
				for(int j=0;j < table.size.dimensions.x;j++) {
					if(tableStartSettings.ContainsKey(table.numbers[i, j].cell))
					{
						LevelData.StartTableData startTableData = tableStartSettings[table.numbers[i, j].cell];
						// A negative start value means "random value, fixed special", which
						// ChangeNumber supplies; otherwise the value is placed as given.
						if(startTableData.value < 0)
						{
							ChangeNumber(table.numbers[i, j], startTableData.special, startTableData.specVal0);
						}else
						{
							table.numbers[i, j].Set(startTableData.value, startTableData.special, startTableData.specVal0);
						}
					}else
					{
						ChangeNumber(table.numbers[i, j], Number.eSpecial.none, 0);
					}
					StartCoroutine(table.numbers[i, j].Anim_Show());
					// Yields after each cell so the board appears one cell per frame.
					yield return 0;
				}
			}
			// Only levels above index 10 turn balancing off after the fill; earlier levels keep
			// weighted drawing for all later refills.
			if(levelData.levelIdx > 10)
			{
				SetNumbersBalancing(false);
			}

			inited = true;	
			
			yield return StartCoroutine(OnInited());
			
			// Screenshot mode captures the level and goes straight back to the menu.
			if(Gamelogic.isMakingShots)
			{
				yield return new WaitForSeconds(0.5f);
				Gamelogic.Instance.MakeShot(levelData);	
				yield return new WaitForSeconds(0.5f);
				Gamelogic.Instance.ChangeState(Gamelogic.eState.menu);
			}
		}
	}
	
	/// <summary>
	/// Returns every cell of the current table to NumberPool; with no table built it does nothing.
	/// </summary>
	public void Deinit()
	{
		if(table != null)
		{
			for(int i=0;i < table.size.dimensions.y;i++) 
			{
				for(int j=0;j < table.size.dimensions.x;j++) 
				{
					NumberPool.Instance.Put(table.numbers[i, j]);
				}
			}
		}
	}
	
	/// <summary>
	/// Reports whether any pair of neighbouring cells could be connected, and picks a random
	/// starting cell of such a pair as the idle hint when none is set. While a tutorial path is
	/// active it always returns true.
	/// </summary>
	bool HasAvailableConnection()
	{
		if(actualTutorialFixConnection != null)
		{
			return true;
		}
		Number n;
		List<Number> possibleConns = new List<Number>();		
		for(int i=0;i < table.size.dimensions.y;i++) 
		{
			for(int j=0;j < table.size.dimensions.x;j++) 
			{
				n = table.numbers[i, j];
				
				// Checking down, down-left, down-right and right from each cell covers every
				// neighbouring pair once, because CanConnectThem without a tutorial path gives the
				// same answer in either order.
				if((i < table.size.dimensions.y-1 && CanConnectThem(n, table.numbers[i+1, j]))		//lent
			   || (i < table.size.dimensions.y-1 && j >= 1 && CanConnectThem(n, table.numbers[i+1, j-1]))		//bal lent
			   || (i < table.size.dimensions.y-1 && j < table.size.dimensions.x-1 && CanConnectThem(n, table.numbers[i+1, j+1]))	//jobb lent
			   || (  j < table.size.dimensions.x-1 && CanConnectThem(n, table.numbers[i  , j+1])))	//jobbra
				{
					possibleConns.Add(n);
				}
			}
		}
		if(possibleConns.Count > 0)
		{
			// The hint is kept once chosen, so it does not jump between calls; Update clears it on
			// release and OnPowerupNumberTapped clears it after shuffle or hammer.
			if(randomHighlightedNumber == null)
			{
				randomHighlightedNumber = possibleConns[Random.Range(0, possibleConns.Count)];
			}
			return true;
		}else
		{
			return false;
		}
	}
	
	/// <summary>
	/// Starts the auto shuffle when no pair is left; the shuffle runs as a coroutine, so this
	/// returns before the board changes.
	/// </summary>
	public void CheckForAutoShuffle()
	{
		if(!HasAvailableConnection())
		{
			StartCoroutine(DoAutoShuffle());
		}
	}
	
	/// <summary>
	/// Counts cells that are not walls, obstacles or apples.
	/// </summary>
	int GetPlayableNumberCount()
	{
		int cnt = 0;
		Number n;
		for(int i=0;i < table.size.dimensions.y;i++) 
		{
			for(int j=0;j < table.size.dimensions.x;j++) 
			{
				n = table.numbers[i, j];
				// HasOnlySpecial is used for walls, so a wall cell that also carries another
				// special is still counted.
				if(!n.HasOnlySpecial(Number.eSpecial.wall)
				&& !n.HasSpecial(Number.eSpecial.destructible_1)
				&& !n.HasSpecial(Number.eSpecial.destructible_2)
				&& !n.HasSpecial(Number.eSpecial.destructible_3)
				&& !n.HasSpecial(Number.eSpecial.destructible_4)
				&& !n.HasSpecial(Number.eSpecial.falling_item))
				{
					cnt++;
				}
			}
		}
		return cnt;
	}
	
	/// <summary>
	/// Decides whether n2 may follow n1 in a chain, or with n2 null whether n1 may start one. An
	/// active tutorial path replaces every rule unless ignoreTutorial is set. Otherwise a pair must
	/// be neighbours, including diagonals, with values differing by exactly 1 or a joker on either
	/// cell, and neither cell may be a wall, apple or destructible. Example: a 4 at (2,3) and a 5
	/// at (3,4) connect; a horizontal_way on either cell would block them because their j differs.
	/// </summary>
	bool CanConnectThem(Number n1, Number n2, bool ignoreTutorial=false)
	{
		// With an empty chain the path's first cell is required; after that the next cell must be
		// the path cell at index Count, and a chain already as long as the path cannot grow.
		if(actualTutorialFixConnection != null && !ignoreTutorial)
		{
			if(playerConnection.Count == 0)
			{
				return actualTutorialFixConnection[0].Equals(n1.cell);
			}else
			{
				if(playerConnection.Count >= actualTutorialFixConnection.Count)
				{
					return false;
				}
				return actualTutorialFixConnection[playerConnection.Count].Equals(n2.cell);
			}
		}
		
		// A single-cell check: the cell must not be a wall, apple or any destructible.
		if(n1 == null || n2 == null)
		{
			if(n1 != null && n1.HasSpecial(Number.eSpecial.wall))
			{
				return false;	
			}
			if(n2 != null && n2.HasSpecial(Number.eSpecial.wall))
			{
				return false;	
			}
			if(n1 != null && n1.HasSpecial(Number.eSpecial.falling_item))
			{
				return false;	
			}
			if(n2 != null && n2.HasSpecial(Number.eSpecial.falling_item))
			{
				return false;	
			}
			if(n1 != null && n1.HasSpecial(Number.eSpecial.destructible_1))
			{
				return false;	
			}
			if(n2 != null && n2.HasSpecial(Number.eSpecial.destructible_1))
			{
				return false;	
			}
			if(n1 != null && n1.HasSpecial(Number.eSpecial.destructible_2))
			{
				return false;	
			}
			if(n2 != null && n2.HasSpecial(Number.eSpecial.destructible_2))
			{
				return false;	
			}
			if(n1 != null && n1.HasSpecial(Number.eSpecial.destructible_3))
			{
				return false;	
			}
			if(n2 != null && n2.HasSpecial(Number.eSpecial.destructible_3))
			{
				return false;	
			}
			if(n1 != null && n1.HasSpecial(Number.eSpecial.destructible_4))
			{
				return false;	
			}
			if(n2 != null && n2.HasSpecial(Number.eSpecial.destructible_4))
			{
				return false;	
			}
			return true;
		}
		
		bool poz = false;
		bool value = false;
		// Neighbour test: both index differences are at most 1. The same cell passes it but then
		// fails the value test unless it holds a joker.
		poz = Mathf.Abs(n1.cell.i - n2.cell.i) <= 1 && !(Mathf.Abs(n1.cell.j - n2.cell.j) > 1);
		
		if(poz) {
			// horizontal_way allows only steps that keep j, and vertical_way only steps that keep
			// i; with both present only the same cell passes.
			if(n1.HasSpecial(Number.eSpecial.horizontal_way) || n2.HasSpecial(Number.eSpecial.horizontal_way))
			{
				poz = n1.cell.j == n2.cell.j;	
				Gamelogic.Instance.test1 = 1;
			}
		}
		
		if(poz) {
			if(n1.HasSpecial(Number.eSpecial.vertical_way) || n2.HasSpecial(Number.eSpecial.vertical_way))
			{
				poz = n1.cell.i == n2.cell.i;	
				Gamelogic.Instance.test1 = 2;
			}
		}
		
		// The blocking specials are applied after the joker, so a joker never links into a wall,
		// apple or destructible.
		value = Mathf.Abs(n1.numValue - n2.numValue) == 1;
		
		// Each matching rule writes its code into Gamelogic.Instance.test1 or test2.
		if(n1.HasSpecial(Number.eSpecial.helper_joker) || n2.HasSpecial(Number.eSpecial.helper_joker))
		{
			value = true;
			Gamelogic.Instance.test2 = 1;
		}
		
		if(n1.HasSpecial(Number.eSpecial.wall) || n2.HasSpecial(Number.eSpecial.wall))
		{
			value = false;	
			Gamelogic.Instance.test2 = 2;
		}
		
		if(n1.HasSpecial(Number.eSpecial.falling_item) || n2.HasSpecial(Number.eSpecial.falling_item))
		{
			value = false;	
			Gamelogic.Instance.test2 = 3;
		}
		
		if(n1.HasSpecial(Number.eSpecial.destructible_1) || n2.HasSpecial(Number.eSpecial.destructible_1)
			|| n1.HasSpecial(Number.eSpecial.destructible_2) || n2.HasSpecial(Number.eSpecial.destructible_2)
			|| n1.HasSpecial(Number.eSpecial.destructible_3) || n2.HasSpecial(Number.eSpecial.destructible_3)
			|| n1.HasSpecial(Number.eSpecial.destructible_4) || n2.HasSpecial(Number.eSpecial.destructible_4))
		{
			value = false;	
			Gamelogic.Instance.test2 = 2;
		}
		
		return poz && value;
	}
		
	/// <summary>
	/// Re-rolls every plain cell: one second of cycling digits, then up to 10 rounds of balanced
	/// redraws, stopping at the first round that leaves a connectable pair. After 10 failed rounds
	/// the last draw stays, and DoAutoShuffle then records the failure.
	/// </summary>
	IEnumerator Shuffle()
	{
		Number n;
		for(int i=0;i < table.size.dimensions.y;i++) 
		{
			for(int j=0;j < table.size.dimensions.x;j++) 
			{
				n = table.numbers[i, j];
				// Only cells with no special are re-rolled; walls, apples, blasters and the like
				// keep their place and value.
				if(n.special == Number.eSpecial.none)
				{
					table.numbers[i, j].StartCycleRandomNumbers(levelData.minNumber, levelData.maxNumber);
				}
			}
		}
		
		SoundManager.Instance.Play(SoundManager.eSfx.PowerupShuffle);
		
		yield return new WaitForSeconds(1);
		
		for(int i=0;i < table.size.dimensions.y;i++) 
		{
			for(int j=0;j < table.size.dimensions.x;j++) 
			{
				n = table.numbers[i, j];
				if(n.special == Number.eSpecial.none)
				{
					table.numbers[i, j].StopCycleRandomNumbers();
				}
			}
		}
		
		// Balancing is turned on for the redraws and off after them, on every level.
		SetNumbersBalancing(true);
		int iterations = 0;
		while(iterations < 10)
		{
			for(int i=0;i < table.size.dimensions.y;i++) 
			{
				for(int j=0;j < table.size.dimensions.x;j++) 
				{
					n = table.numbers[i, j];
					if(n.special == Number.eSpecial.none)
					{
						ChangeNumber(n, Number.eSpecial.none, 0);
					}
				}
			}
			if(HasAvailableConnection())
			{
				Debug.Log("SHUFFLE ITERATIONS: " + iterations);
				break;	
			}
			iterations++;
		}
		
		SetNumbersBalancing(false);
	}
	
	/// <summary>
	/// Adds to the round score and shows the new total; no clamp is applied.
	/// </summary>
	void AddScore(int scr)
	{
		score += scr;
		
		gui.SetScore(score);
	}

	/// <summary>
	/// Resets the weights to uniform over maxNumber-minNumber+1 values. The array is reused and
	/// made anew only when a level's range is wider than it.
	/// </summary>
	void SetNumbersBalancing(bool b)
	{
		needBalanceNumbers = b;
		int nc = levelData.maxNumber - levelData.minNumber + 1;
		if(numberWeights == null || numberWeights.Length < nc)
		{
			numberWeights = new float[nc];
		}
		for(int i = 0;i < nc;i++)
		{
			numberWeights[i] = 1.0f/nc;
		}
	}
	
	/// <summary>
	/// Draws a value from minNumber to maxNumber. With balancing on it spins a roulette over
	/// numberWeights and shifts 20% of an even share from the drawn value to the others, so repeats
	/// get rarer. Example with 5 values: all weights start at 0.2; drawing the first value makes it
	/// 0.16 and the other four 0.21 each, and the total stays 1.
	/// </summary>
	int GetRandomNumber()
	{
		if(needBalanceNumbers)
		{
			int nc = levelData.maxNumber - levelData.minNumber + 1;
			// Each weight is the width of one value's slot on the 0..1 line; the first slot whose
			// running sum passes p wins.
			float p = Random.value;
			float sum=0;
			for(int i = 0;i < nc;i++)
			{
				sum += numberWeights[i];
				if(p < sum)
				{
					// d is 20% of an even share and dd splits it among the other nc-1 values; with
					// a single value no other weight is touched.
					float d = 1.0f/nc * 0.2f;
					float dd = d/(nc-1);
					numberWeights[i] -= d;
					for(int j=0;j < nc;j++)
					{
						if(j != i)
						{
							numberWeights[j] += dd;	
						}
					}
					return levelData.minNumber + i;
				}
			}
			// Reached only when floating-point rounding leaves the running sum at or below p.
			return -1;
		}else
		{
			// The upper bound is exclusive for integer Random.Range, hence the +1.
			return Random.Range(levelData.minNumber, levelData.maxNumber+1);
		}
	}
	
	
	/// <summary>
	/// Gives a cell a new value and special. An existing special is kept. A plain cell may instead
	/// receive one special from specialItemsToGenerate, with a chance that grows on each call until
	/// it fires. The value is re-rolled unless the cell is a wall or joker, which get 0, or is
	/// coming out of a destructible, which keeps its value.
	/// </summary>
	void ChangeNumber(Number n, Number.eSpecial s = Number.eSpecial.none, int specVal0 = 0)
	{
		Number.eSpecial sToApply = s;
		// A cell that already has a special keeps it, so refilling never removes blasters, walls
		// or apples.
		if(n.special != Number.eSpecial.none)
		{
			sToApply = n.special;
		}else
		{
			foreach(SpecialItemToGenerate item in specialItemsToGenerate)
			{
				// Apples and bombs come from their own passes, Conn_UpdateFallingItemGenerating
				// and Conn_CreateSpecialItemToGenerateBombs, so they are skipped here.
				if(item.countGenerate > 0 && item.special != Number.eSpecial.falling_item && item.special != Number.eSpecial.bomb)
				{
					// Each call adds about countGenerateTotal / (7 * moves), scaled by a random
					// factor from 0.5 to 1.5. For example 7 items over 20 moves adds about 0.05,
					// so the chance builds over roughly a score of refills.
					float singlePropChange = 1.0f/levelData.moves;
					singlePropChange /= 7;
					singlePropChange *= item.countGenerateTotal;
					item.chance += singlePropChange * Random.Range(0.5f, 1.5f);
					Debug.Log("SPECIAL CHANCE -  " + item.special + " " + item.chance);
					// countGenerate equal to 999 forces the spawn on the next chance check.
					if(Random.value < item.chance || item.countGenerate == 999)
					{
						bool isValidPosition = false;
						// Specials spawn only outside the last third of the columns, j below x
						// minus max(round(x / 3), 1); for 12 columns that means j up to 7.
						if(n.cell.j < table.size.dimensions.x - Mathf.Max(Mathf.RoundToInt(table.size.dimensions.x/3), 1))
						{
							isValidPosition = true;
						}
						if(isValidPosition)
						{
							sToApply = item.special;
							item.countGenerate--;
							item.chance = 0;
						}
						// The first item whose roll succeeds ends the search even when the
						// position is rejected, and then its chance is kept for the next call.
						break;
					}
				}
			}
		}

		// Starts from the current value, so the branches below change it only where they need to.
		int val = n.numValue;
		if(sToApply != n.special)
		{
			// Relies on destructible_1..destructible_4 being consecutive in Number.eSpecial; a
			// cell leaving a destructible keeps the number shown beneath it.
			bool destrWasOff1 = n.special >= Number.eSpecial.destructible_1 && n.special <= Number.eSpecial.destructible_4;
			if(sToApply == Number.eSpecial.none && n.specialWas == Number.eSpecial.destructible_1)
			{
				destrWasOff1 = true;	
			}
			// Walls and jokers carry value 0, so a cell leaving one of them gets 0 here; the
			// plain-cell check below may still re-roll it.
			if(n.HasSpecial(Number.eSpecial.wall) || n.HasSpecial(Number.eSpecial.helper_joker))
			{
				val = 0;
			}else if(!destrWasOff1)
			{
				val = GetRandomNumber();
			}
		}else
		{
			// Cells whose only special is a way marker keep the marker but get a new value.
			if(n.HasOnlySpecial(Number.eSpecial.horizontal_way) || n.HasOnlySpecial(Number.eSpecial.vertical_way))
			{
				val = GetRandomNumber();
			}
		}
		// Any cell ending up plain gets a fresh value, unless it just came out of destructible_1
		// and so keeps its number.
		if(sToApply == Number.eSpecial.none && n.specialWas != Number.eSpecial.destructible_1)
		{
			val = GetRandomNumber();
		}
		n.Set(val, sToApply, specVal0);
	}
	
	/// <summary>
	/// Prepares the HUD and per-round goal copies, hooks the start popup's close and start buttons,
	/// then waits for the popup flow. Level index 0 and screenshot mode skip the popup and start at
	/// once.
	/// </summary>
	IEnumerator OnBeforeInit()
	{
		gui.SetMaxScore(levelData.maxScore);
		gui.SetStarScoreLimits(levelData.starScoreLimits);
		moves = levelData.moves;
		gui.SetMoves(moves);
		
		// New goal objects take only type and target, so the level's own goals keep their values
		// across replays.
		goals = new List<LevelData.LevelGoal>();
		foreach(LevelData.LevelGoal g in levelData.goals)
		{
			goals.Add(new LevelData.LevelGoal(g.type, g.target));
		}	
		gui.InitGoalComponents(goals);
		score = 0;
		gui.SetScore(0);
		
		Debug.Log("BEFORE INIT");
		// These callbacks decide the flow: close goes back to the menu, start continues into the
		// level.
		GUI2D.Instance.guiIngameStart.OnCloseAction = OnIngameStartClose;
		GUI2D.Instance.guiIngameStart.OnStart = OnIngameStartStart;
		if(levelData.levelIdx > 0 && !Gamelogic.isMakingShots)
		{
			GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiMainMenu.AnimOut());
			yield return GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiIngameStart.Show(levelData));
		}else
		{
			yield return GUI2D.Instance.StartCoroutine(OnIngameStartStart());
		}
	}

	/// <summary>
	/// Handles the start popup's close button: hides it, returns to the menu and waits for the menu
	/// animation. It does nothing while any GUI_Base animation runs.
	/// </summary>
	IEnumerator OnIngameStartClose()
	{
		if(!GUI_Base.isAnimating)
		{
			GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiIngameStart.Hide());
			Gamelogic.Instance.ChangeState(Gamelogic.eState.menu);
			yield return GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiMainMenu.AnimIn());
		}
	}
	
	/// <summary>
	/// Handles the start button: hides the menu and popup behind the loading screen, may grant a
	/// powerup reward, shows the in-game GUI and then hides loading. OnInited waits for the loading
	/// screen to close before enabling input.
	/// </summary>
	IEnumerator OnIngameStartStart()
	{
		
		if(levelData.levelIdx > 0)
		{
			GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiMainMenu.Hide());	
		}else
		{
			yield return GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiMainMenu.Hide());	
		}
		
		yield return GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiLoading.Show());
		
		GUI2D.Instance.guiIngameStart.needPopupCloseSound = false;
		
		yield return GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiIngameStart.Hide());
		
		// The reward fires when the newest unlocked level has been played without a win exactly as
		// many times as User.GetRewardPlayCount asks; the counter is raised first, so the same
		// threshold does not fire again.
		if(User.LastUnlockedLevel == levelData.levelIdx && User.PlayWithoutWin == User.GetRewardPlayCount(levelData.levelIdx))
		{
			User.PlayWithoutWin++;
			User.SaveData();
			if(GameDatas.NOOB_PLAYER_REWARD_POWERUP > 0)
				yield return GUI2D.Instance.StartCoroutine(GUI2D.Instance.ShowPowerupRewardGUI(GameDatas.NOOB_PLAYER_REWARD_POWERUP));
		}
		
		gui.gameObject.SetActive(true);
		yield return GUI2D.Instance.StartCoroutine(gui.Show());
		yield return new WaitForSeconds(0.5f);
		yield return GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiLoading.Hide());
	}
	
	/// <summary>
	/// Finishes setup once the board exists: builds the in-play special generators, waits out the
	/// loading screen, runs any tutorial and path for the first move, then enables input and checks
	/// for a board with no pair.
	/// </summary>
	IEnumerator OnInited()
	{
		if(levelData.specialItems != null)
		{
			foreach(LevelData.LevelSpecialItem spec in levelData.specialItems)
			{
				// countLater items are the ones spawned during play, separate from the
				// countAtStart placement in Init.
				specialItemsToGenerate.Add(new SpecialItemToGenerate(spec.special, spec.countLater));
			}
		}
		
		playerMoves = 0;
		// Input stays off until the loading screen closes and the tutorial has run.
		EnableInput(false);
		numLoops = 0;

		// Polls each frame until OnIngameStartStart has hidden the loading screen.
		while(GUI2D.Instance.guiLoading.gameObject.activeInHierarchy)
		{
			yield return 0;	
		}
		
		// Level "anu_destr_01" sets up the path stored under move -1; other levels, except
		// "anu_tut_bomb" and map 1, use move 0.
		if(levelData.name == "anu_destr_01")
		{
			SetTutorialFixConnection(-1);
		}else if(levelData.name != "anu_tut_bomb" && levelData.levelMapId != 1)
		{
			SetTutorialFixConnection(0);
		}
		
		yield return GUI2D.Instance.StartCoroutine(gui.ShowTutorial(levelData, playerMoves));
		
		// Sets the path for the current move after the tutorial, unless lastShowedMove holds 999.
		if(lastShowedMove != 999)
			SetTutorialFixConnection(playerMoves);
		
		if(!isHammering)
			EnableInput(true);
		
		timeLastPlayerAction = Time.time;
		
		// A powerup tutorial needs its board unchanged, so the auto shuffle is skipped then.
		if(!HasTutorialShuffle && !HasTutorialHammer && !HasTutorialJoker)
			CheckForAutoShuffle();
		
		EnableInput(true);
	}
	
	/// <summary>
	/// Sets or clears the forced tutorial path for a move index and redraws helper dimming. A path
	/// is used only when the level defines one for that move and the level is not yet completed.
	/// </summary>
	void SetTutorialFixConnection(int move)
	{
		Debug.Log("SetTutorialFixConnection - " + move);
		// A simple tutorial popup without an OK button closes itself as the next step begins.
		if(GUI2D.Instance.guiTutorialSimplePopup.isShown && !GUI2D.Instance.guiTutorialSimplePopup.needOkButton)
		{
			GUI2D.Instance.guiTutorialSimplePopup.RestoreObjects(false);
			Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiTutorialSimplePopup.Hide());
		}
		
		if(levelData.fixConnectionsPerMove != null 
			&& levelData.fixConnectionsPerMove.ContainsKey(move)
			&& !User.IsLevelCompleted(levelData.levelIdx))
		{	
			// Each move's path is set up only once, so repeated calls keep the hand animation from
			// restarting.
			if(lastShowedMove != move)
			{
				lastShowedMove = move;
				actualTutorialFixConnection = levelData.fixConnectionsPerMove[move];
				List<Vector3> posList = new List<Vector3>();
				foreach(CellIndex cell in actualTutorialFixConnection)
				{
					posList.Add(table.GetNumber(cell).transform.position);
				}
				gui.ShowTutorialHand(posList);
				needToHelperFade = true;
				
				OnPlayerConnectionChanged();
			}
		}else
		{
			actualTutorialFixConnection = null;
			gui.ShowTutorialHand(null);
			timeLastPlayerAction = Time.time;
			needToHelperFade = false;
			OnPlayerConnectionChanged();
		}
	}
	
	/// <summary>
	/// Grants extra moves and marks the round as assisted for the score log.
	/// </summary>
	public void AddMoves(int plusMoves)
	{
		needToSendScoreAnalitics = false;
		moves += plusMoves;
		gui.SetMoves(moves);
		// Forces the busy counter back to 0 so that input and hints work again after the
		// out-of-moves popup.
		connectionsInProgress = 0;
	}
	
	/// <summary>
	/// Per-frame input handler, active only while the round is initialised, unpaused and in the
	/// ingame state. In a powerup mode a mouse-button-0 release on a cell applies the powerup.
	/// Otherwise holding the button builds, extends or trims the chain, and releasing it commits
	/// the chain to HandleConnection. The idle hint and helper dimming are also driven from here.
	/// </summary>
	void Update()
	{
		// Checked first, so nothing here runs before Init finishes or after GameOver starts.
		if(!inited)
			return;
		if(Gamelogic.Instance.isPaused)
			return;
		if(Gamelogic.Instance.state != Gamelogic.eState.ingame)
			return;
		
		// Recomputes the challenge board's scroll from apple positions each frame.
		UpdateScreenOffset(false);
		
		table.Update();

		if(isUserInputEnabled)
		{
			// Powerup modes keep the idle timer fresh so the hint does not appear while choosing a
			// target.
			if(isShuffling)
			{
				timeLastPlayerAction = Time.time;
				if(Input.GetMouseButtonUp(0))
				{
					Vector3 mpos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
					CellIndex cell = table.GetCell(mpos);
					if(cell != null)
					{
						// The shuffle charge is spent on a tap anywhere on the board; the tapped
						// cell has no other effect.
						OnPowerupNumberTapped(table.GetNumber(cell));
						
						StartCoroutine(Shuffle());
						playerConnection.Clear();
						OnPlayerConnectionChanged();
					}
				}
			}else if(isHammering)
			{
				timeLastPlayerAction = Time.time;
				if(Input.GetMouseButtonUp(0))
				{
					Vector3 mpos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
					CellIndex cell = table.GetCell(mpos);
					if(cell != null)
					{
						Number n = table.GetNumber(cell);
						bool isValid = true;
						
						// In the hammer tutorial only the cell at (2,3) is accepted.
						if(HasTutorialHammer)
						{
							if(n.cell.i != 2 || n.cell.j != 3)
							{
								isValid = false;	
							}
						}
						
						if(isValid && CanConnectThem(n, null) && n.CanBeHammered())
						{
							// The hammer clears every hammerable cell on the board sharing the
							// tapped value; tapping a 7, for example, removes all hammerable 7s.
							playerConnection.Clear();
							int numVal = n.numValue;
							for(int i=0;i < table.size.dimensions.y;i++)
							{
								for(int j=0;j < table.size.dimensions.x;j++)
								{
									if(table.numbers[i, j].CanBeHammered() && table.numbers[i, j].numValue == numVal)
									{
										playerConnection.Add(table.numbers[i, j]);
									}
								}
							}
							SoundManager.Instance.Play(SoundManager.eSfx.PowerupHammer);
							OnPowerupNumberTapped(n);
							StartCoroutine(HandleConnection(playerConnection, eConnectionType.powerup_hammer));
							
							playerConnection.Clear();
							OnPlayerConnectionChanged();
						}
					}
				}
			}else if(isJokering)
			{
				timeLastPlayerAction = Time.time;
				if(Input.GetMouseButtonUp(0))
				{
					Vector3 mpos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
					CellIndex cell = table.GetCell(mpos);
					if(cell != null)
					{
						Number n = table.GetNumber(cell);
						
						if(CanConnectThem(n, null) && n.CanBeJokered())
						{			
							SoundManager.Instance.Play(SoundManager.eSfx.PowerupJoker);
							OnPowerupNumberTapped(n);
							// The joker becomes value 0 with the helper_joker special, which
							// CanConnectThem accepts next to any value.
							n.Set(0, Number.eSpecial.helper_joker, 0);
							n.CreateJokerBirthEffect();
							
							playerConnection.Clear();
							OnPlayerConnectionChanged();	
						}
					}
				}
			}else
			{
				// Runs every frame while the button is held, so each cell under the pointer is
				// tried in turn.
				if(Input.GetMouseButton(0))
				{
					
					Vector3 mpos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
					CellIndex cell = table.GetCell(mpos);
					if(cell != null)
					{
						if(gui.HasPauseMenu())
						{
							GUI2D.Instance.StartCoroutine(gui.ShowPauseMenu(false));
						}
						timeLastPlayerAction = Time.time;
						Number n = table.GetNumber(cell);
						
						if(randomHighlightedNumber != null)
							randomHighlightedNumber.Highlight(false);
						
						// The first cell only has to be able to start a chain.
						if(playerConnection.Count == 0)
						{
							if(CanConnectThem(n, null))
							{
								playerConnection.Add(n);
								OnPlayerConnectionChanged();
								if(playerConnection.Count > 0)
								{
									gui.SetActualNumber(playerConnection[playerConnection.Count-1]);
								}else
								{
									gui.SetActualNumber(null);
								}
								SetGUIGoalsSum(playerConnection);
								gui.FadePowerUpNames();
								SoundManager.Instance.SetConnect(0);
								SoundManager.Instance.Play(SoundManager.eSfx.Connect);
							}
						}else
						{
							// Extends when the cell is new to the chain, or when it is the first
							// cell and the chain has over 2 cells, which closes a loop.
							if(!playerConnection.Contains(n) || (playerConnection.Count > 2 && playerConnection[0] == n))
							{
								Number n1 = playerConnection[playerConnection.Count-1];
								CellIndex prevCell = n1.cell;
								// A chain that is already a closed loop takes no further cells.
								if(playerConnection.Count < 2 || playerConnection[0] != n1)
								{
									if(CanConnectThem(n1, n))
									{
										playerConnection.Add(n);
										OnPlayerConnectionChanged();
										if(playerConnection.Count > 0)
										{
											gui.SetActualNumber(playerConnection[playerConnection.Count-1]);
										}else
										{
											gui.SetActualNumber(null);
										}
										SetGUIGoalsSum(playerConnection);
										AddConnectionTo(n1, n);
										
										//hangok - amig nincs kiertekelve
										if(playerConnection.Count == GameDatas.CONNECTION_BONUS_LENGTH_1)
										{
											SoundManager.Instance.Play(SoundManager.eSfx.LongChain1);	
										}else if(playerConnection.Count == GameDatas.CONNECTION_BONUS_LENGTH_2)
										{
											SoundManager.Instance.Play(SoundManager.eSfx.LongChain2);	
										}else if(playerConnection.Count == GameDatas.CONNECTION_BONUS_LENGTH_3)
										{
											SoundManager.Instance.Play(SoundManager.eSfx.LongChain3);	
										}else
										{
											SoundManager.Instance.SetConnect(playerConnection.Count-1);
											SoundManager.Instance.Play(SoundManager.eSfx.Connect);
										}
									}	
								}
							}else
							{
								// Moving back onto an earlier cell trims everything after it; for
								// a chain A B C D, touching B removes C and D.
								int j = -1;
								for(int i=0;i < playerConnection.Count-1;i++)
								{
									if(playerConnection[i].Equals(n))
									{
										j = i;
										break;
									}
								}
								if(j >= 0)
								{
									// The last cell is not searched, so staying on it changes
									// nothing.
									playerConnection.RemoveRange(j+1, playerConnection.Count-j-1);
									OnPlayerConnectionChanged();
									if(playerConnection.Count > 0)
									{
										gui.SetActualNumber(playerConnection[playerConnection.Count-1]);
									}else
									{
										gui.SetActualNumber(null);
									}
									if(playerConnection.Count > 1)
									{
										SetGUIGoalsSum(playerConnection);	
									}else
									{
										SetGUIGoalsSum(null);
									}
									// Connectors are rebuilt from scratch for the trimmed chain.
									ClearConnectionPool();
									for(int i=0;i < playerConnection.Count-1;i++)
									{
										AddConnectionTo(playerConnection[i], playerConnection[i+1]);
									}
									
									//hangok - amig nincs kiertekelve
									if(playerConnection.Count == GameDatas.CONNECTION_BONUS_LENGTH_1)
									{
										SoundManager.Instance.Play(SoundManager.eSfx.LongChain1);	
									}else if(playerConnection.Count == GameDatas.CONNECTION_BONUS_LENGTH_2)
									{
										SoundManager.Instance.Play(SoundManager.eSfx.LongChain2);	
									}else if(playerConnection.Count == GameDatas.CONNECTION_BONUS_LENGTH_3)
									{
										SoundManager.Instance.Play(SoundManager.eSfx.LongChain3);	
									}else
									{
										SoundManager.Instance.SetConnect(playerConnection.Count-1);
										SoundManager.Instance.Play(SoundManager.eSfx.Connect);
									}
								}
							}
						}
					}
				}
				// On release the chain is committed if it has at least 2 cells and, under a
				// tutorial path, traces the whole path; a partial tutorial chain is dropped.
				if(Input.GetMouseButtonUp(0))
				{
					gui.SetActualNumber(null);
					SetGUIGoalsSum(null);
					
					if(playerConnection.Count > 1)
					{
						// HandleConnection copies the list before its first yield, so clearing
						// playerConnection right after starting it is harmless.
						if(actualTutorialFixConnection == null || actualTutorialFixConnection.Count == playerConnection.Count)
						{
							StartCoroutine(HandleConnection(playerConnection, eConnectionType.normal));
							randomHighlightedNumber = null;
							needToHelperFade = false;
						}else
						{
							randomHighlightedNumber = null;
						}
					}
					// The chain is cleared on every release, committed or not.
					if(playerConnection.Count > 0)
					{
						ClearConnectionPool();
						playerConnection.Clear();
						OnPlayerConnectionChanged();
					}
				}
				
				// Level index 0, and level 1 before its first move, keep helper dimming on
				// whenever nothing is resolving.
				if(connectionsInProgress == 0 && !needToHelperFade)
				{
					if(levelData.levelIdx == 0 || (levelData.levelIdx == 1 && moves == levelData.moves))
					{
						needToHelperFade = true;
						OnPlayerConnectionChanged();	
					}
				}
				// After the level's idle time a hint cell is picked if needed and highlighted; the
				// highlight is removed on the next press.
				if(Time.time - timeLastPlayerAction > GameDatas.TimeToHighlightingNumber(levelData.levelIdx))
				{
					if(randomHighlightedNumber == null)
					{
						HasAvailableConnection();
					}
					if(randomHighlightedNumber != null)
					{
						randomHighlightedNumber.Highlight(true);	
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Scrolls a challenge board so the apple nearest the start stays on screen, and records how
	/// many columns back from the last column that apple is. Other modes are left alone.
	/// </summary>
	void UpdateScreenOffset(bool force)
	{
		if(levelData.mode != LevelData.eModeType.challenge)
			return;
		if(force)
		{
			// A forced call fits the view to the first cell and treats the whole board length as
			// open.
			longLevelCurrentHeight = (int)levelData.tableSize.x;
			table.SetScreenOffset(Mathf.Min(new float[]{-table.numbers[0, 0].transform.localPosition.y + 270}), force);
		}else
		{
			Number n;
			// The start value works as "no apple"; with no apples left the height becomes 0.
			float minStart = 99999;
			int maxFallingI = 0;
			for(int i=0;i < table.size.dimensions.y;i++) 
			{
				for(int j=0;j < table.size.dimensions.x;j++) 
				{
					n = table.numbers[i, j];
					if(n.special == Number.eSpecial.falling_item)
					{
						minStart = Mathf.Min(-n.transform.localPosition.y + 270, minStart);
						// The apple farthest from the last column sets the height; for example 20
						// columns with apples at j 5 and 12 give max(15, 8) = 15.
						maxFallingI = Mathf.Max((int)table.size.dimensions.x - j, maxFallingI);
					}
				}
			}
			longLevelCurrentHeight = maxFallingI;
			Debug.Log("longLevelCurrentHeight - " + longLevelCurrentHeight);
			table.SetScreenOffset(minStart, force);	
		}
	}
	
	public eGameOverState GetGameOverState()
	{
		return gameOverState;
	}

	/// <summary>
	/// Blocks input and shows the out-of-moves popup; what happens next depends on that popup.
	/// </summary>
	public IEnumerator OnNoMoreMoves()
	{
		EnableInput(false);
		yield return GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiNoMoreMoves.Show());
	}
	
	/// <summary>
	/// Shuffles the board while holding the busy counter up, and marks the round as failed if still
	/// no pair exists afterwards and no outcome was set before.
	/// </summary>
	public IEnumerator DoAutoShuffle()
	{
		connectionsInProgress++;
		yield return GUI2D.Instance.StartCoroutine(gui.ShowFeedbackPopup(0));
		yield return StartCoroutine(Shuffle());
		connectionsInProgress--;
		// Only the state is recorded here; this coroutine does not start GameOver itself.
		if(!HasAvailableConnection() && gameOverState == eGameOverState.none)
		{
			gameOverState = eGameOverState.fail_no_available_connections;
		}
	}
	
	/// <summary>
	/// Enters shuffle mode when a charge is left and the mode is not already on; the charge is
	/// spent only on the tap.
	/// </summary>
	public void OnPowerupSelected_Shuffle()
	{
		if(User.PowerUp_ShuffleCount <= 0)
			return;
		if(isShuffling)
			return;
		isShuffling = true;
		OnPowerupSelected();
	}
	
	public void OnPowerupSelected_Hammer()
	{
		if(User.PowerUp_HammerCount <= 0)
			return;
		if(isHammering)
			return;
		isHammering = true;
		OnPowerupSelected();
	}
	
	public void OnPowerupSelected_Joker()
	{
		if(User.PowerUp_JokerCount <= 0)
			return;
		if(isJokering)
			return;
		isJokering = true;
		OnPowerupSelected();
		
		// The joker tutorial pins the only allowed target to the cell at [2,2].
		if(HasTutorialJoker)
		{
			actualTutorialFixConnection = new List<CellIndex>(new CellIndex[]{table.numbers[2, 2].cell});
			
			needToHelperFade = true;
			OnPlayerConnectionChanged();
		}
	}
	
	/// <summary>
	/// Shared entry into a powerup mode: raises the busy counter so Update's idle fade logic treats
	/// the board as busy, shakes every eligible cell and turns on dimming.
	/// </summary>
	void OnPowerupSelected()
	{
		connectionsInProgress++;
		for(int i=0;i < table.size.dimensions.y;i++) 
		{
			for(int j=0;j < table.size.dimensions.x;j++) 
			{
				if((isShuffling && table.numbers[i, j].CanShuffle())
				|| (isHammering && table.numbers[i, j].CanBeHammered())
				|| (isJokering && table.numbers[i, j].CanBeJokered()))
				{
					table.numbers[i, j].Shake(true, 1.75f);
				}
			}
		}
		
		needToHelperFade = true;
		OnPlayerConnectionChanged();
	}
	
	/// <summary>
	/// Leaves every powerup mode without spending a charge, stops all shaking and lowers the busy
	/// counter raised on entry, never below 0.
	/// </summary>
	public void OnPowerupCancelled()
	{
		if(GUI2D.Instance.guiTutorialSimplePopup.isShown)
		{
			GUI2D.Instance.guiTutorialSimplePopup.RestoreObjects(true);
			GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiTutorialSimplePopup.Hide());
		}
		if(isShuffling)
		{
			gui.animShuffleActivate.Play("PowerUpDeactivate");
		}
		if(isHammering)
		{
			gui.animHammerActivate.Play("PowerUpDeactivate_2");
		}
		if(isJokering)
		{
			gui.animJokerActivate.Play("PowerUpDeactivate_3");
		}
		isShuffling = false;
		isHammering = false;
		isJokering = false;
		for(int i=0;i < table.size.dimensions.y;i++) 
		{
			for(int j=0;j < table.size.dimensions.x;j++) 
			{
				table.numbers[i, j].Shake(false, 1.75f);
			}
		}
		
		needToHelperFade = false;
		OnPlayerConnectionChanged();
		gui.HideFeedbacks();
		
		if(connectionsInProgress > 0)
			connectionsInProgress--;
	}
	
	/// <summary>
	/// Spends one charge of the active powerup, reports it to achievements and analytics, saves,
	/// and leaves the mode. The mode flags are read for reporting before they are cleared at the
	/// end.
	/// </summary>
	void OnPowerupNumberTapped(Number n)
	{
		needToSendScoreAnalitics = false;
		if(GUI2D.Instance.guiTutorialSimplePopup.isShown)
		{
			GUI2D.Instance.guiTutorialSimplePopup.RestoreObjects(true);
			GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiTutorialSimplePopup.Hide());
		}
		// The flags are checked in the same order as in Update, so only one charge is taken per
		// tap.
		if(isShuffling)
		{
			gui.animShuffleActivate.Play("PowerUpDeactivate");
			User.PowerUp_ShuffleCount--;
		}else if(isHammering)
		{
			gui.animHammerActivate.Play("PowerUpDeactivate_2");
			User.PowerUp_HammerCount--;
		}else if(isJokering)
		{
			gui.animJokerActivate.Play("PowerUpDeactivate_3");
			User.PowerUp_JokerCount--;
		}
		// Shuffle and hammer change the board, so the hint is picked anew on the board they leave.
		if((isShuffling || isHammering) && randomHighlightedNumber != null)
		{
			randomHighlightedNumber.Highlight(false);
			randomHighlightedNumber = null;
		}
		
		// Progress is given in percent: 3 uses, for example, report 60 for LittleHelp, 15 for
		// Cheater and 6 for Maximalist.
		AchievementData.UsedHelpers++;
		PluginManager.social.ReportAchievement(eAchievement.LittleHelp, AchievementData.UsedHelpers / 5.0f * 100.0f);
		PluginManager.social.ReportAchievement(eAchievement.Cheater, AchievementData.UsedHelpers / 20.0f * 100.0f);
		PluginManager.social.ReportAchievement(eAchievement.Maximalist, AchievementData.UsedHelpers / 50.0f * 100.0f);
		
		Dictionary<string, string> analParams = new Dictionary<string, string>();
		analParams.Add("Type", isShuffling ? "SHUFFLE" : isHammering ? "HAMMER" : "LINKER");
		
		// Read after the decrement, so it reports the charges left after this use.
		analParams.Add("Remaining", (isShuffling ? User.PowerUp_ShuffleCount : isHammering ? User.PowerUp_HammerCount : User.PowerUp_JokerCount).ToString());
		analParams.Add("Level", levelData.levelMapId.ToString());
		// Sends the moves already spent, the level's move budget minus what is left.
		analParams.Add("ReaminingMoves", (levelData.moves - moves).ToString());
		PluginManager.analytics.TrackEvent(eEvent.PowerupUsed, analParams);
		
		User.SaveData();
		
		gui.SetPowerUpCounts();
		
		gui.textPowerupTap.gameObject.SetActive(false);
		
		for(int i=0;i < table.size.dimensions.y;i++) 
		{
			for(int j=0;j < table.size.dimensions.x;j++) 
			{
				table.numbers[i, j].Shake(false, 1.75f);
			}
		}
		// Any powerup tutorial ends with its first use.
		HasTutorialShuffle = false;
		HasTutorialHammer = false;
		HasTutorialJoker = false;
		isShuffling = isHammering = isJokering = false;
		needToHelperFade = false;
		OnPlayerConnectionChanged();
		gui.HideFeedbacks();
		
		if(connectionsInProgress > 0)
			connectionsInProgress--;
	}
	
	/// <summary>
	/// True when every goal has reached its target; a level with no goals counts as finished.
	/// </summary>
	public bool IsFinished()
	{
		foreach(LevelData.LevelGoal g in goals)
		{
			if(g.value < g.target)
			{
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Ends the round once: plays the success bonus, reports analytics, builds the Result, updates
	/// progress, lives and challenge timing, then switches to the results state. forceResult skips
	/// the waits and animations.
	/// </summary>
	public IEnumerator GameOver(eGameOverState gameOverState, bool forceResult = false)
	{
		if(!inited)
			yield break;
		
		// Cleared at once, so Update stops and a second call returns early.
		inited = false;
		
		// Captured before the success bonus, whose move countdown changes only the display.
		int movesRemaining = moves;
		
		gui.OnEndGame(gameOverState);
		
		if(!forceResult)
			yield return new WaitForSeconds(0.5f);
		
		// The score before the bonus, kept for the completion log line.
		int beforescore = score;
		
		// Reads the parameter, which hides the field of the same name inside this method.
		if(gameOverState == eGameOverState.success)
		{
			yield return StartCoroutine(gui.ShowFeedbackPopup(2));
			
			yield return StartCoroutine(DoGameOverMoveEffects());
		}
		
		if(gameOverState == eGameOverState.success)
		{
			Dictionary<string, string> analParams = new Dictionary<string, string>();
			analParams.Add("Level", levelData.levelMapId.ToString());
			analParams.Add("RemainingMoves", movesRemaining.ToString());
			analParams.Add("Score", score.ToString());
			analParams.Add("Loops", numLoops.ToString());
			analParams.Add("LivesUsed", User.Get_DEBUG_LevelPlayCounts(levelData.name).ToString());
			
			PluginManager.analytics.TrackEvent(eEvent.LevelCompelted, analParams);
		}else if(gameOverState == eGameOverState.fail_no_more_moves)
		{
			AnalyticsData.IncreaseLevelFailedCount(levelData.levelMapId);
			Dictionary<string, string> analParams = new Dictionary<string, string>();
			analParams.Add("Level", levelData.levelMapId.ToString());
			analParams.Add("FailedCount", AnalyticsData.GetLevelFailedCount(levelData.levelMapId).ToString());
			PluginManager.analytics.TrackEvent(eEvent.LevelFailed, analParams);
		}
		
		result = new Result();

		ClearConnectionPool();
		
		if(!forceResult)
		{
			SoundManager.Instance.Play(SoundManager.eSfx.ScoreAdd_High);
			for(int i=0;i < table.size.dimensions.y;i++) 
			{
				for(int j=0;j < table.size.dimensions.x;j++) 
				{
					StartCoroutine(table.numbers[i, j].Anim_Hide());
					yield return new WaitForSeconds(0.02f);	
				}
			}
		}
		result.LevelData = levelData;
		result.NextLevelData = LevelDatas.GetLevelData(levelData.levelIdx+1);
		result.Score = score;
		if(gameOverState == eGameOverState.success)
		{
			result.IsCompleted = true;
			// A won level always gets at least one star.
			result.StarCount = levelData.GetStarCount(score);
			if(result.StarCount == 0)
				result.StarCount = 1;
			if(!User.IsLevelCompleted(levelData.levelIdx))
			{
				result.IsJustCompleted = true;
				User.NeedToChangeLevelOnMainMeinMenu = levelData.levelIdx + 1;
			}
			
			if(result.LevelData.levelIdx == User.LastUnlockedLevel)
			{
				User.PlayWithoutWin = 0;
			}
			
			if(levelData.mode == LevelData.eModeType.general)
			{
				User.CompleteLevel(levelData.levelIdx, result.StarCount, result.Score, true);
			}else if(levelData.mode == LevelData.eModeType.challenge)
			{
				// A won challenge cannot be played again for 6 hours.
				User.NextChallengeTime = System.DateTime.Now.AddHours(6);
				User.ChallengePlayCount++;
				User.SaveData();
			}
		
			// The score line differs when powerups or extra moves were used during the round.
			if(needToSendScoreAnalitics)
			{
			
				int pc = User.Get_DEBUG_LevelPlayCounts(levelData.name);
				User.Set_DEBUG_LevelPlayCounts(levelData.name, 0);
				Debug.Log("[" + levelData.levelMapId + "] - LevelName = " + levelData.name + "  BeforeScore - " + beforescore + " - Score =  " + score  + " - Moves remaining - " + movesRemaining + " - Lose life: " + pc);
			
			}else
			{
				int pc = User.Get_DEBUG_LevelPlayCounts(levelData.name);
				Debug.Log("HASZNALTAL SEGITSEGET!!!! - [" + levelData.levelMapId + "] - LevelName = " + levelData.name + "  BeforeScore - " + beforescore + " - Score =  " + score + " - Moves remaining - " + movesRemaining + " - Lose life: " + pc);
			}
		}else
		{
			// A loss costs a life and counts as another play of the newest level if this is that
			// level.
			result.IsCompleted = false;
			result.StarCount = 0;	
			
			if(result.LevelData.levelIdx == User.LastUnlockedLevel)
			{
				User.PlayWithoutWin++;
			}
			int pc = User.Get_DEBUG_LevelPlayCounts(levelData.name);
			User.Set_DEBUG_LevelPlayCounts(levelData.name, pc+1);
			
			User.ConsumeLives(1);
		}
		
		if(!forceResult)
			yield return new WaitForSeconds(0.5f);
		if(!forceResult)
			yield return GUI2D.Instance.StartCoroutine(gui.Hide());
		
		if(gameOverState != eGameOverState.success)
			SoundManager.Instance.Play(SoundManager.eSfx.GameOver);
		

		// Switches the game to its results state.
		Gamelogic.Instance.ChangeState(Gamelogic.eState.results);
	}
	
	/// <summary>
	/// Starts the hide animation on every cell; the coroutines run on GUI2D.Instance.
	/// </summary>
	public void OnPaused()
	{
		if(table != null)
		{
			for(int i=0;i < table.size.dimensions.y;i++) 
			{
				for(int j=0;j < table.size.dimensions.x;j++) 
				{
					GUI2D.Instance.StartCoroutine(table.numbers[i, j].Anim_Hide());
				}
			}
		}
	}
	
	/// <summary>
	/// Restores the table scale on each cell before it animates back in.
	/// </summary>
	public void OnResumed()
	{
		if(table != null)
		{
			for(int i=0;i < table.size.dimensions.y;i++) 
			{
				for(int j=0;j < table.size.dimensions.x;j++) 
				{
					table.numbers[i, j].SetScale(table.GetNumberScale());
					GUI2D.Instance.StartCoroutine(table.numbers[i, j].Anim_Show());
				}
			}
		}
	}
	
	/// <summary>
	/// Success bonus: turns up to 5 random plain cells, one per remaining move, into line blasters
	/// while the move display counts down, then fires every blaster on the board and refills cells
	/// that disappeared.
	/// </summary>
	IEnumerator DoGameOverMoveEffects()
	{
		int iterations = 1;
		// With one pass, the whole remaining move count is spread over this pass's blasters.
		float moveDecreaseAmount = moves / (float)iterations;
		float movesF = moves;
		for(int it=0;it < iterations;it++)
		{
			List<Number> goodNumbersToHelper = new List<Number>();	
			for(int i=0;i < table.size.dimensions.y;i++) 
			{
				for(int j=0;j < table.size.dimensions.x;j++) 
				{
					if(table.numbers[i, j].special == Number.eSpecial.none)
					{
						goodNumbersToHelper.Add(table.numbers[i, j]);
					}
				}
			}
			
			// For example 8 moves left gives 5 blasters, and the display steps down by 1.6 each:
			// 6, 5, 3, 2, 0.
			int cnt = Mathf.Min(moves, 5);
			cnt = Mathf.Min(cnt, goodNumbersToHelper.Count);
			for(int i=0;i < cnt;i++)
			{			
				int idx = Random.Range(0, goodNumbersToHelper.Count);
				// rnd is 0 or 1 here, choosing a vertical or horizontal line blaster.
				int rnd = Random.Range(0, 2);
				Number.eSpecial specialType;
				if(rnd == 0)
				{
					specialType = Number.eSpecial.blaster_vert;
				}else if(rnd == 1)
				{
					specialType = Number.eSpecial.blaster_hor;
				}else
				{
					specialType = Number.eSpecial.blaster_round;	
				}
				gui.ShowBlasterBirth(goodNumbersToHelper[idx].transform.position, 0, 1);
				goodNumbersToHelper[idx].CreateBlasterCharge2Effect();
				SoundManager.Instance.Play(SoundManager.eSfx.BlasterBirth);
				goodNumbersToHelper[idx].Shake(true, 1.75f);
				yield return new WaitForSeconds(0.2f);
				goodNumbersToHelper[idx].Shake(false, 1.75f);
				goodNumbersToHelper[idx].Set(goodNumbersToHelper[idx].numValue, specialType, 0);
				goodNumbersToHelper.RemoveAt(idx);
				
				yield return new WaitForSeconds(Random.Range(0.05f, 0.2f));
				movesF -= moveDecreaseAmount / cnt;
				gui.SetMoves(Mathf.RoundToInt(movesF));
			}
			
			// Blasters fire one after another; any cell left invisible is refilled at once so the
			// board stays full.
			for(int i=0;i < table.size.dimensions.y;i++) 
			{
				for(int j=0;j < table.size.dimensions.x;j++) 
				{
					Number n = table.numbers[i, j];
					if(n.IsBlaster())
					{
						yield return StartCoroutine(n.OnConnected());
						yield return new WaitForSeconds(0.05f);
						if(!n.isVisible)
						{
							ChangeNumber(n, Number.eSpecial.none, 0);
							StartCoroutine(n.Anim_Show());
						}
					}
				}
			}	
		}
		yield return new WaitForSeconds(1);
	}
	
	public bool IsStarted()
	{
		return playerMoves > 0;
	}
	
	public void EnableInput(bool e)
	{
		isUserInputEnabled = e;
	}
	
	/// <summary>
	/// Resolves a triggered special as its own chain through HandleConnection: a bomb takes every
	/// non-wall cell, a round blaster its 3x3 area, a line blaster its row and/or column. A
	/// destructible_1 only adds to the wall goal. The nested HandleConnection raises the busy
	/// counter, so the outer move finishes only after it.
	/// </summary>
	public IEnumerator Conn_OnSpecialItemUsed(Number n, Number.eSpecial special)
	{
		Debug.Log("USE SPECIAL ITEM - " + n.cell + " " + special);
		Number tmp;
		
		switch(special)
		{
		// The bomb may be listed twice; Conn_ChangeNumbers removes duplicates, and the
		// bomb_explosion type marks the round as failed.
		case Number.eSpecial.bomb:
			List<Number> connection = new List<Number>();
			if(!n.isPlayedNow)
				connection.Add(n);
			for(int i=0;i < table.size.dimensions.y;i++) 
			{
				for(int j=0;j < table.size.dimensions.x;j++) 
				{
					tmp = table.numbers[i, j];
					if(tmp.HasSpecial(Number.eSpecial.wall))
						continue;
					connection.Add(tmp);
				}
			}
			yield return StartCoroutine(HandleConnection(connection, eConnectionType.bomb_explosion));
		break;
		
		// conn holds cells that will really be cleared; blastConnection holds every cell in range,
		// used only for the blast visuals.
		case Number.eSpecial.blaster_round:
			{
			List<Number> conn = new List<Number>();
			List<Number> blastConnection = new List<Number>();
			if(!n.isPlayedNow)
				conn.Add(n);
			n.specialVisual_BlasterRound.PlayBlastLines();
			blastConnection.Add(n);
			// Covers the blaster's cell and its up to 8 neighbours, clipped at the board edges.
			for(int i=-1;i <= 1; i++) 
				{
				for(int j=-1;j <= 1; j++)
					{
						int x = n.cell.i+i;
						int y = n.cell.j+j;
						if(x >= 0 && x < table.size.dimensions.y && y >= 0 && y < table.size.dimensions.x)
						{
							tmp = table.numbers[x, y];
							if(tmp.CanBeBlasted())
								conn.Add(tmp);
							blastConnection.Add(tmp);
						}
					}
				}
			// During the end bonus the blaster score is multiplied by
			// GameDatas.GAMEOVER_BLASTER_SCORE_MULTIPLIER.
			int score = GameDatas.BlasterScore;
			if(gameOverState == eGameOverState.success)
			{
				score = (int)(score * GameDatas.GAMEOVER_BLASTER_SCORE_MULTIPLIER);
			}
			AddScore(score);
			gui.ShowScore(score, n.gameObject);
			StartCoroutine(PlayBlastEffect(blastConnection));
			yield return StartCoroutine(HandleConnection(conn, eConnectionType.helper_blast_round));
			}
		break;
		
		// Cross blasters run both the i walk and the j walk below.
		case Number.eSpecial.blaster_hor:
		case Number.eSpecial.blaster_vert:
		case Number.eSpecial.blaster_cross:
			{
			List<Number> conn = new List<Number>();
			List<Number> blastConnection = new List<Number>();
			if(!n.isPlayedNow)
				conn.Add(n);
			if(special == Number.eSpecial.blaster_hor)
			{
				n.specialVisual_BlasterHorizontal.PlayBlastLines();
			}else if(special == Number.eSpecial.blaster_vert)
				{
				n.specialVisual_BlasterVertical.PlayBlastLines();
			}else if(special == Number.eSpecial.blaster_cross)
			{
				n.specialVisual_BlasterCross.PlayBlastLines();	
			}
				
			blastConnection.Add(n);

			if(special == Number.eSpecial.blaster_hor || special == Number.eSpecial.blaster_cross)
				{
				// The walk along i reaches at most len cells each way; challenge boards cap it at
				// 5, so a board of 4 rows still uses 4.
				int len = (int)table.size.dimensions.y;
				if(levelData.mode == LevelData.eModeType.challenge)
				{
					len = Mathf.Min(len, 5);	
				}
				for(int i=0;i < len; i++) 
				{
						int x = n.cell.i+i;
						if(x >= 0 && x < table.size.dimensions.y)
						{
							tmp = table.numbers[x, n.cell.j];
							if(tmp.CanBeBlasted())
								conn.Add(tmp);
							blastConnection.Add(tmp);
						}
						x = n.cell.i-i;
						if(x >= 0 && x < table.size.dimensions.y)
						{
							tmp = table.numbers[x, n.cell.j];
							if(tmp.CanBeBlasted())
								conn.Add(tmp);
							blastConnection.Add(tmp);
						}
					}
				}
			if(special == Number.eSpecial.blaster_vert || special == Number.eSpecial.blaster_cross)
				{
				// The walk along j is capped at 7 cells each way on challenge boards.
				int len = (int)table.size.dimensions.x;
				if(levelData.mode == LevelData.eModeType.challenge)
				{
					len = Mathf.Min(len, 7);	
				}
				for(int i=0;i < len; i++) 
				{
						int y = n.cell.j+i;
						if(y >= 0 && y < table.size.dimensions.x)
						{
							tmp = table.numbers[n.cell.i, y];
							if(tmp.CanBeBlasted())
								conn.Add(tmp);
							blastConnection.Add(tmp);
						}
						y = n.cell.j-i;
						if(y >= 0 && y < table.size.dimensions.x)
						{
							tmp = table.numbers[n.cell.i, y];
							if(tmp.CanBeBlasted())
								conn.Add(tmp);
							blastConnection.Add(tmp);
						}
					}
				}
			if(gameOverState == eGameOverState.success)
			{
				AddScore(1250);	
			}else
			{
				AddScore(250);	
			}
			gui.ShowScore(gameOverState == eGameOverState.success ? 1250 : 250, n.gameObject);
			StartCoroutine(PlayBlastEffect(blastConnection));
			yield return StartCoroutine(HandleConnection(conn, eConnectionType.helper_blast_line));
			}
		break;
		// Adds 1 to the first DestroyWalls goal only and flies a grey marker to it.
		case Number.eSpecial.destructible_1:
			foreach(LevelData.LevelGoal goal in goals)
			{
				if(goal.type == LevelData.LevelGoal.eType.DestroyWalls)
				{
					goal.value++;
					Vector3 toPos;
					if(gui.GetScorePos(LevelData.LevelGoal.eType.DestroyWalls, out toPos))
					{
						ScoreAddEffect scoreEffect = Gamelogic.Instance.GetScoreAddEffect();
						if(scoreEffect != null)
						{
							scoreEffect.DoAnim(n.transform.position, toPos, new Color(0.6f, 0.6f, 0.7f));
						}
					}
					gui.RefreshGoals(goals);
					break;
				}
			}
		break;
		}
	}
	
	/// <summary>
	/// Only normal chains get the success sound plus a score sound chosen by length: under the
	/// first bonus length low, under the second medium, otherwise high.
	/// </summary>
	void Conn_PlaySound(eConnectionType type, int length)
	{
		switch(type)
		{
		case eConnectionType.normal:
			SoundManager.Instance.Play(SoundManager.eSfx.Success);
			if(length < GameDatas.CONNECTION_BONUS_LENGTH_1)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.ScoreAdd_Low, 0.2f);
			}else if(length < GameDatas.CONNECTION_BONUS_LENGTH_2)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.ScoreAdd_Med, 0.2f);	
			}else
			{
				SoundManager.Instance.Play(SoundManager.eSfx.ScoreAdd_High, 0.2f);	
			}
		break;
		}
	}
	
	/// <summary>
	/// Sums the values of cells that can give score. A normal chain adds the sum plus the length
	/// bonus from GameDatas.connectionScores and shows one total at its last cell; other types only
	/// show each cell's value and add nothing here.
	/// </summary>
	void Conn_AddScore(List<Number> connection, eConnectionType type)
	{
		int sum = 0;
		int sumCnt = 0;
		foreach(Number n in connection)
		{
			if(!n.CanAddScore())
			{
				continue;	
			}
			sum += n.numValue;
			if(type != eConnectionType.normal)
			{
				gui.ShowScore(n.numValue, n.gameObject);
			}
			sumCnt++;
		}
		if(type == eConnectionType.normal)
		{
			// The bonus index is clamped to the table's last entry, so chains longer than the
			// table get its last bonus; a chain 2,3,4, for example, scores 9 plus
			// connectionScores[3].
			sum += GameDatas.connectionScores[Mathf.Min(sumCnt, GameDatas.connectionScores.Count-1)];
			AddScore(sum);
			gui.ShowScore(sum, connection[connection.Count-1].gameObject);
		}
	}
	
	int CountNumberInConnection(int num, List<Number> connection)
	{
		int sum = 0;
		foreach(Number n in connection)
		{
			if(n.numValue == num)
			{
				sum ++;
			}
		}
		return sum;
	}
	
	/// <summary>
	/// Adds the deduplicated cells to CountTo and to the collect-number goals, refreshing the goal
	/// display after each goal.
	/// </summary>
	void Conn_RefreshCountGoals(List<Number> conn, eConnectionType type)
	{
		List<Number> connection = new List<Number>(conn);
		Util.RemoveDuplicates(connection);
		foreach(LevelData.LevelGoal goal in goals)
		{
			switch(goal.type)
			{
			case LevelData.LevelGoal.eType.CountTo:
				// CountTo grows only from normal and hammer clears, with the same rules as the
				// preview in SumConnection.
				if(type == eConnectionType.normal || type == eConnectionType.powerup_hammer)
					goal.value += SumConnection(LevelData.LevelGoal.eType.CountTo, connection);
				break;
			case LevelData.LevelGoal.eType.CollectNumber0:
				goal.value += CountNumberInConnection(0, connection);
				break;
			case LevelData.LevelGoal.eType.CollectNumber1:
				goal.value += CountNumberInConnection(1, connection);
				break;
			case LevelData.LevelGoal.eType.CollectNumber2:
				goal.value += CountNumberInConnection(2, connection);
				break;
			case LevelData.LevelGoal.eType.CollectNumber3:
				goal.value += CountNumberInConnection(3, connection);
				break;
			case LevelData.LevelGoal.eType.CollectNumber4:
				goal.value += CountNumberInConnection(4, connection);
				break;
			case LevelData.LevelGoal.eType.CollectNumber5:
				goal.value += CountNumberInConnection(5, connection);
				break;
			case LevelData.LevelGoal.eType.CollectNumber6:
				goal.value += CountNumberInConnection(6, connection);
				break;
			case LevelData.LevelGoal.eType.CollectNumber7:
				goal.value += CountNumberInConnection(7, connection);
				break;
			case LevelData.LevelGoal.eType.CollectNumber8:
				goal.value += CountNumberInConnection(8, connection);
				break;
			case LevelData.LevelGoal.eType.CollectNumber9:
				goal.value += CountNumberInConnection(9, connection);
				break;
			}
			gui.RefreshGoals(goals);
		}
	}
	
	/// <summary>
	/// Adds each scoring blaster in the deduplicated list to every CollectBlaster goal.
	/// </summary>
	public void Conn_RefreshBlasterGoals(List<Number> conn)
	{
		List<Number> connection = new List<Number>(conn);
		Util.RemoveDuplicates(connection);
		foreach(LevelData.LevelGoal goal in goals)
		{
			switch(goal.type)
			{
			case LevelData.LevelGoal.eType.CollectBlaster:
				int cnt = 0;
				foreach(Number n in connection)
				{
					if(!n.CanAddScore())
					{
						continue;	
					}
					if(n.IsBlaster())
					{
						cnt++;
					}
				}	
				goal.value += cnt;
				break;
			}
			gui.RefreshGoals(goals);
		}
	}
	
	
	/// <summary>
	/// After a move, advances every special cell outside the chain through UpdateBombAfterMove,
	/// then plays a tick sound chosen by the lowest bomb timer on the board.
	/// </summary>
	IEnumerator Conn_UpdateBombsAfterMove(List<Number> connection, eConnectionType type)
	{
		bool wasBomb = false;
		int minTimer = int.MaxValue;
		for(int i=0;i < table.size.dimensions.y;i++) 
		{
			for(int j=0;j < table.size.dimensions.x;j++) 
			{
				Number n = table.numbers[i, j];
				if(n.special != Number.eSpecial.none)
				{
					if(n.HasSpecial(Number.eSpecial.bomb))
					{
						// Waits 0.35 seconds once, at the first bomb found, so that a board
						// without bombs passes at once.
						if(!wasBomb)
						{
							wasBomb = true;
							yield return new WaitForSeconds(0.35f);
						}
						if(minTimer > n.bombTimer)
						{
							minTimer = n.bombTimer;
						}
					}
					
					// Every special cell outside the chain is updated, not only bombs.
					if(!connection.Contains(n))
					{
						yield return StartCoroutine(n.UpdateBombAfterMove(connection, type));
					}
				}
			}
		}
		if(wasBomb)
		{
			// A lowest timer of 2 or less plays the last-tick sound.
			if(minTimer > 2)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.BombTick);	
			}else
			{
				SoundManager.Instance.Play(SoundManager.eSfx.BombLastTick);	
			}			
		}
	}
	
	/// <summary>
	/// Lets each special cell react to the finished chain through UpdateDestructibleAfterMove, and
	/// plays the wall-break sound once per move.
	/// </summary>
	IEnumerator Conn_UpdateDestructiblesAfterMove(List<Number> connection, eConnectionType type)
	{
		bool isRemoved = false;
		bool isSoundPlayed = false;
		for(int i=0;i < table.size.dimensions.y;i++) 
		{
			for(int j=0;j < table.size.dimensions.x;j++) 
			{
				n = table.numbers[i, j];
				if(n.special != Number.eSpecial.none)
				{
					isRemoved = n.UpdateDestructibleAfterMove(connection, type);
					if(!isSoundPlayed && isRemoved)
					{
						isSoundPlayed = true;
						SoundManager.Instance.Play(SoundManager.eSfx.DestructibleWallOff);	
					}
				}
			}
		}
		yield break;
	}
	
	/// <summary>
	/// Refills cells from a resolved chain. For every type except bomb it refills, one by one, the
	/// cells that became invisible. A bomb instead spreads a wave from the first listed cell that
	/// turns cells into walls by distance.
	/// </summary>
	IEnumerator Conn_ChangeNumbers(List<Number> conn, eConnectionType type)
	{
		List<Number> connection = new List<Number>(conn);
		Util.RemoveDuplicates(connection);
		// Cells that are still visible were not consumed and are left alone.
		if(type != eConnectionType.bomb_explosion)
		{
			for(int i=0;i < connection.Count;i++)
			{
				n = connection[i];
				if(!n.isVisible)
				{
					ChangeNumber(n, Number.eSpecial.none, 0);
					StartCoroutine(n.Anim_Show());
					// Refill pacing: 0.05 seconds per cell, but a round blast waits 0.05 only
					// after the first cell and 0.02 after each later one.
					switch(type)
					{
					case eConnectionType.normal:
					case eConnectionType.powerup_hammer:
					case eConnectionType.helper_blast_line:
						yield return new WaitForSeconds(0.05f);
					break;
					
					case eConnectionType.helper_blast_round:
						if(i == 0)
						{
							yield return new WaitForSeconds(0.05f);
						}else
						{
							yield return new WaitForSeconds(0.02f);
						}
					break;
					}
				}
			}
		}else
		{
			// The wave grows by 1300 units per second up to 2200, so a cell 650 units away turns
			// after about half a second.
			float dist = 0;
			float maxDist = 2200;
			float speed = 1300;
			Vector3 startPos = connection[0].transform.position;
			startPos.z = 0;
			while(dist < maxDist)
			{
				for(int i=0;i < connection.Count;i++)
				{
					n = connection[i];
					if(n.HasSpecial(Number.eSpecial.wall))
					{
						continue;	
					}
					Vector3 nPos = n.transform.position;
					nPos.z = 0;
					if(Vector3.Distance(startPos, nPos) < dist)
					{
						n.CreateExplosion();
						
						n.Set(0, Number.eSpecial.wall);	
					}
				}
				// Ends early once every cell is a wall, so the wave does not run to its full reach
				// for nothing.
				bool allWall = true;
				for(int i=0;i < table.size.dimensions.y;i++) 
				{
					for(int j=0;j < table.size.dimensions.x;j++) 
					{
						if(!table.numbers[i, j].HasSpecial(Number.eSpecial.wall))
						{
							allWall = false;	
							break;
						}
					}
					
					if(!allWall)
					{
						break;	
					}
				}
				if(allWall)
				{
					break;
				}
				yield return 0;
				dist += Time.deltaTime * speed;
			}
		}
	}
	
	
	
	/// <summary>
	/// Settles the move count after a normal chain: an open chain costs one move, a closed loop
	/// costs none and adds to the Loop goal. It also raises playerMoves and may show the few-moves
	/// tutorial.
	/// </summary>
	IEnumerator Conn_DecreaseMoveCount(List<Number> connection, eConnectionType type)
	{
		if(type == eConnectionType.normal)
		{
			if(connection.Count > 1)
			{
				
				// The first and last entries are the same cell only for a closed loop.
				if(connection[0] != connection[connection.Count-1])
				{
					moves--;
					gui.SetMoves(moves);
				}else
				{
					numLoops++;
					gui.AddIngameMessage(GUI_IngameMessage.eType.loop);
					SoundManager.Instance.Play(SoundManager.eSfx.Loop);
					
					Number n = connection[0];
					foreach(LevelData.LevelGoal goal in goals)		//gyuruzik targymodositas
					{
						if(goal.type == LevelData.LevelGoal.eType.Loop)
						{
							goal.value++;
							Vector3 toPos;
							if(gui.GetScorePos(LevelData.LevelGoal.eType.Loop, out toPos))
							{
								ScoreAddEffect scoreEffect = Gamelogic.Instance.GetScoreAddEffect();
								if(scoreEffect != null)
								{
									scoreEffect.DoAnim(n.transform.position, toPos, new Color(0.6f, 0.6f, 0.7f));
								}
							}
							gui.RefreshGoals(goals);
							break;
						}
					}
				}
			}
			// The few-moves tip appears once, at 3 moves left, in general mode, while the level is
			// not yet finished.
			if(moves == 3 && !User.TutorialFewMovesShown && !IsFinished() && levelData.mode == LevelData.eModeType.general)
			{
				User.TutorialFewMovesShown = true;
				NewContent nc = NewContent.GetNewContent(eNewContent.tutorial_moves);
				if(nc != null && NewContent.IsNewContentOnLevel(nc.ID, levelData))
				{
					yield return GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiTutorialSimplePopup.Show(nc, new List<GameObject>(new GameObject[]{gui.goMoves, gui.goalComponents[0].gameObject}), true));
				}
			}
			// Raised for loops as well, because tutorial steps are keyed by chains played and not
			// by moves spent.
			playerMoves++;
			if(levelData.levelIdx == 0)
			{
				StartCoroutine(gui.ShowTutorialMoveChanged(connection[connection.Count-1].transform.position + new Vector3(0, 50, 0), true));	
			}
			timeLastPlayerAction = Time.time;
		}
	}
	
	/// <summary>
	/// Reports chain-length achievements at 10, 15, 20 and 25 entries and adds closed loops to the
	/// necklace progress.
	/// </summary>
	void Conn_UpdateAchievements(List<Number> connection)		//gyuruzik
	{
		if(connection.Count >= 10)
		{
			PluginManager.social.ReportAchievement(eAchievement.LongChain, 100);
		}
		if(connection.Count >= 15)
		{
			PluginManager.social.ReportAchievement(eAchievement.VeryLongChain, 100);
		}
		if(connection.Count >= 20)
		{
			PluginManager.social.ReportAchievement(eAchievement.WhatAChain, 100);
		}
		if(connection.Count >= 25)
		{
			PluginManager.social.ReportAchievement(eAchievement.ImpossibleChain, 100);
		}
		// Necklace progress in percent; for example 3 loops report 60, 20 and about 8.6.
		if(connection[0] == connection[connection.Count-1])
		{
			AchievementData.ClosedChainsMade++;
			PluginManager.social.ReportAchievement(eAchievement.CopperNecklace, AchievementData.ClosedChainsMade / 5.0f * 100.0f);
			PluginManager.social.ReportAchievement(eAchievement.SilverNecklace, AchievementData.ClosedChainsMade / 15.0f * 100.0f);
			PluginManager.social.ReportAchievement(eAchievement.GoldenNecklace, AchievementData.ClosedChainsMade / 35.0f * 100.0f);
		}
	}
	
	/// <summary>
	/// Refills every cell still marked played, one every 0.05 seconds.
	/// </summary>
	IEnumerator Conn_SetNewNumbers()
	{
		for(int i=0;i < table.size.dimensions.y;i++) 
		{
			for(int j=0;j < table.size.dimensions.x;j++) 
			{
				n = table.numbers[i, j];
				if(n.isPlayedNow)
				{
					ChangeNumber(n, Number.eSpecial.none, 0);
					StartCoroutine(n.Anim_Show());
					yield return new WaitForSeconds(0.05f);
				}
			}
		}
	}

	/// <summary>
	/// Awards blasters by the length of the last normal chain: 6+ gives a line blaster, 9+ adds a
	/// round one, 12+ adds a cross, all on distinct random plain cells while any is left. Challenge
	/// boards use only cells in the visible stretch. Never on level index 0.
	/// </summary>
	IEnumerator Conn_CreateBlasters(int connectionLength)
	{
		// Level index 0 gets no blasters.
		if(levelData.levelIdx == 0)
		{
			yield break;	
		}
		// Candidates are gathered before the length check, so they reflect the board before any
		// blaster is placed.
		List<Number> goodNumbersToHelper = new List<Number>();

		for(int i=0;i < table.size.dimensions.y;i++) 
		{
			for(int j=0;j < table.size.dimensions.x;j++) 
			{
				// On challenge boards only the last longLevelCurrentHeight columns are used, so
				// blasters appear where the apple still has to go.
				if(levelData.mode == LevelData.eModeType.challenge && j < table.size.dimensions.x - longLevelCurrentHeight)
				{
					continue;	
				}
				if(table.numbers[i, j].special == Number.eSpecial.none)
				{
					goodNumbersToHelper.Add(table.numbers[i, j]);
				}
			}
		}
		
		// Chains below the first bonus length only reset the GUI length display.
		if(connectionLength < GameDatas.CONNECTION_BONUS_LENGTH_1)
		{
			gui.SetConnectionLength(0);
			yield break;
		}
			
		yield return new WaitForSeconds(0.2f);
	
		if(connectionLength >= GameDatas.CONNECTION_BONUS_LENGTH_4)
		{
			gui.AddIngameMessage(GUI_IngameMessage.eType.epic_chain);	
		}else if(connectionLength >= GameDatas.CONNECTION_BONUS_LENGTH_3)
		{
			gui.AddIngameMessage(GUI_IngameMessage.eType.long_chain);	
		}else if(connectionLength >= GameDatas.CONNECTION_BONUS_LENGTH_2)
		{
			gui.AddIngameMessage(GUI_IngameMessage.eType.medium_chain);	
		}
		
		// The highest tier is placed first and each chosen cell is removed from the candidates, so
		// one chain never places two blasters on the same cell.
		if(connectionLength >= GameDatas.CONNECTION_BONUS_LENGTH_3 && goodNumbersToHelper.Count > 0)
		{
				int idx = Random.Range(0, goodNumbersToHelper.Count);
			gui.ShowBlasterBirth(goodNumbersToHelper[idx].transform.position, 2, 0);
			goodNumbersToHelper[idx].CreateBlasterChargeEffect();
			SoundManager.Instance.Play(SoundManager.eSfx.BlasterBirth);
			goodNumbersToHelper[idx].Shake(true, 2.3f);
			yield return new WaitForSeconds(0.8f);
			goodNumbersToHelper[idx].Shake(false, 1.75f);
			goodNumbersToHelper[idx].Set(goodNumbersToHelper[idx].numValue, Number.eSpecial.blaster_cross, 0);
			goodNumbersToHelper.RemoveAt(idx);
		}else
		{
			gui.SetConnectionLength(0, 2);
		}
		
		// Tiers not reached reset their GUI arc through SetConnectionLength with their tier index.
		if(connectionLength >= GameDatas.CONNECTION_BONUS_LENGTH_2 && goodNumbersToHelper.Count > 0)
		{
			int idx = Random.Range(0, goodNumbersToHelper.Count);
			gui.ShowBlasterBirth(goodNumbersToHelper[idx].transform.position, 1, 0);
			goodNumbersToHelper[idx].CreateBlasterChargeEffect();
			SoundManager.Instance.Play(SoundManager.eSfx.BlasterBirth);
			goodNumbersToHelper[idx].Shake(true, 2.3f);
			yield return new WaitForSeconds(0.8f);
			goodNumbersToHelper[idx].Shake(false, 1.75f);
			goodNumbersToHelper[idx].Set(goodNumbersToHelper[idx].numValue, Number.eSpecial.blaster_round, 0);
			goodNumbersToHelper.RemoveAt(idx);
		}else
		{
			gui.SetConnectionLength(0, 1);
		}
		
		// The line blaster is the tier whose birth can start the blaster tutorial.
		if(connectionLength >= GameDatas.CONNECTION_BONUS_LENGTH_1 && goodNumbersToHelper.Count > 0)
		{
			int idx = Random.Range(0, goodNumbersToHelper.Count);
			gui.ShowBlasterBirth(goodNumbersToHelper[idx].transform.position, 0, 0);
			goodNumbersToHelper[idx].CreateBlasterChargeEffect();
			SoundManager.Instance.Play(SoundManager.eSfx.BlasterBirth);
			goodNumbersToHelper[idx].Shake(true, 2.3f);
			yield return new WaitForSeconds(0.8f);
			goodNumbersToHelper[idx].Shake(false, 1.75f);
			goodNumbersToHelper[idx].Set(goodNumbersToHelper[idx].numValue, Random.value < 0.5f ? Number.eSpecial.blaster_hor : Number.eSpecial.blaster_vert, 0);
			yield return new WaitForSeconds(0.2f);
			// The first blaster ever starts the tutorial: a plain neighbour, tried up, down, left,
			// then right, is set one value away from the blaster and becomes a forced two-cell
			// path from that neighbour to the blaster.
			if(!User.TutorialBlasterShown && gameOverState == eGameOverState.none)
			{
				User.TutorialBlasterShown = true;
				Number n1 = null;
				Number n2 = goodNumbersToHelper[idx];
				n1 = table.GetNumber(n2.cell.i-1, n2.cell.j);
				if(n1 == null || n1.special != Number.eSpecial.none)
				{
					n1 = table.GetNumber(n2.cell.i+1, n2.cell.j);
				}
				if(n1 == null || n1.special != Number.eSpecial.none)
				{
					n1 = table.GetNumber(n2.cell.i, n2.cell.j-1);
				}
				if(n1 == null || n1.special != Number.eSpecial.none)		
				{
					n1 = table.GetNumber(n2.cell.i, n2.cell.j+1);
				}
				List<GameObject> objList = new List<GameObject>();
				objList.Add(n2.gameObject);
				if(n1 != null)
				{	
					// The neighbour's value goes one below the blaster's when that stays at or
					// above minNumber, otherwise one above; a blaster showing 3 with minNumber 0
					// gives a neighbour of 2.
					if(n2.numValue > levelData.minNumber)
					{
						n1.Set(n2.numValue-1, Number.eSpecial.none, 0);
					}else
					{
						n1.Set(n2.numValue+1, Number.eSpecial.none, 0);
					}
					objList.Add(n1.gameObject);
					objList.Add(gui.tutorialHand.gameObject);
					List<Vector3> posList = new List<Vector3>();
					posList.Add(n1.transform.position);
					posList.Add(n2.transform.position);
					gui.ShowTutorialHand(posList);
					List<CellIndex> cellList = new List<CellIndex>();
					cellList.Add(n1.cell);
					cellList.Add(n2.cell);
					actualTutorialFixConnection = cellList;
				}
				NewContent nc = NewContent.GetNewContent(eNewContent.tutorial_blaster);
				if(nc != null && levelData.mode == LevelData.eModeType.general)
				{
					yield return new WaitForSeconds(0.2f);
					// Without a neighbour no path exists, so input stays off and the popup is
					// shown with an OK button instead.
					EnableInput(n1 != null);
					yield return GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiTutorialSimplePopup.Show(nc, objList, n1 == null));
				}
			}
			goodNumbersToHelper.RemoveAt(idx);
		}else
		{
			gui.SetConnectionLength(0, 0);	
		}
	}
	
	/// <summary>
	/// Places bombs for the first bomb generator that still has a count: about countGenerateTotal /
	/// moves per move, plus a random -1, 0 or 1, on distinct random plain cells.
	/// </summary>
	IEnumerator Conn_CreateSpecialItemToGenerateBombs()
	{
		foreach(SpecialItemToGenerate item in specialItemsToGenerate)
		{
			if(item.countGenerate > 0 && item.special == Number.eSpecial.bomb)
			{
				List<Number> availableNumbers = new List<Number>();
				for(int i=0;i < table.size.dimensions.y;i++) 
				{
					for(int j=0;j < table.size.dimensions.x;j++) 
					{
						if(table.numbers[i, j].special == Number.eSpecial.none)
						{
							availableNumbers.Add(table.numbers[i, j]);
						}
					}
				}
				// For example 30 bombs over 20 moves rounds 1.5 to 2, then the roll gives 1 to 3;
				// a result of 0 or less places nothing.
				int genCnt = Mathf.RoundToInt((float)item.countGenerateTotal / levelData.moves);
				genCnt += Random.Range(-1, 2);
				for(int i=0;i < genCnt;i++)
				{
					if(availableNumbers.Count > 0)
					{
						Number n = availableNumbers[Random.Range(0, availableNumbers.Count)];
						availableNumbers.Remove(n);
						item.countGenerate--;
						n.Set(n.numValue, Number.eSpecial.bomb, 0);
						n.specialVisual_Bomb.PlayBornAnim();
						Debug.Log("SET BOMB - " + item.countGenerate);
					}
				}
				break;
			}
		}
		yield break;
	}
	
	/// <summary>
	/// Scratch cell reference shared by several methods and coroutines; each loop assigns it before
	/// use.
	/// </summary>
	Number n;
	/// <summary>
	/// Number of AnimateFallingItem coroutines still moving an apple; Conn_UpdateFallingItems waits
	/// for it to reach 0.
	/// </summary>
	int waitingForFallinItems = 0;
	/// <summary>
	/// Apples moved in the current falling pass; reset at the start of each Conn_UpdateFallingItems
	/// call.
	/// </summary>
	int movedFallingItems = 0;
	/// <summary>
	/// Slides apples forward along j into cleared cells and scores apples that reach the last
	/// column. For each given cell, an apple sitting one column before it moves through
	/// MoveFallingItem, and the pass repeats while anything moved. Each apple taken out at the end
	/// is scored and the pass runs again from its cell, so the apples behind it follow.
	/// </summary>
	IEnumerator Conn_UpdateFallingItems(List<Number> connection, eConnectionType type)
	{
		movedFallingItems = 0;
		List<Number> newConnection = new List<Number>();
		List<Number> fallingItems = new List<Number>();
		Number n;
		for(int i=0;i < connection.Count;i++)
		{
			Number n1 = connection[i];
			int x = n1.cell.i;
			int y = n1.cell.j;
			// Only an apple right before a cleared cell moves; cells that were destructible when
			// the move began, tracked in hasDestructible, block it even if they broke during this
			// move.
			if(n1.cell.j > 0)
			{
				n = table.numbers[n1.cell.i, n1.cell.j-1];	
				if(n.HasSpecial(Number.eSpecial.falling_item) && n.CanBeMoved() 
					&& !n1.HasSpecial(Number.eSpecial.destructible_1) 
					&& !n1.HasSpecial(Number.eSpecial.destructible_2) 
					&& !n1.HasSpecial(Number.eSpecial.destructible_3)
					&& !hasDestructible.Contains(n1))
				{
					if(MoveFallingItem(n))
					{
						fallingItems.Add(n);
					}
					// The cell now standing in the apple's old place is queued for refill unless
					// it was played this move.
					if(!table.numbers[x, y-1].isPlayedNow)
					{
						newConnection.Add(table.numbers[x, y-1]);
					}
					yield return new WaitForSeconds(0.1f);
				}
			}
		}
		// Repeats until a pass moves no apple, so a chain of apples one behind another all
		// advance.
		if(fallingItems.Count > 0)
		{
			yield return StartCoroutine(Conn_UpdateFallingItems(connection, type));
		}
		
		// Waits for every apple animation before refilling, so refills do not land under a moving
		// apple.
		while(waitingForFallinItems > 0)
		{
			yield return 0;
		}
		StartCoroutine(Conn_ChangeNumbers(newConnection, eConnectionType.normal));
		
		LevelData.LevelGoal appleGoal = null;
	
		foreach(LevelData.LevelGoal goal in goals)
		{
			if(goal.type == LevelData.LevelGoal.eType.CollectApple)
			{
				appleGoal = goal;
				break;	
			}
		}
		// Scores apples that reached the last column; the k-th apple of this pass scores k times
		// GameDatas.FallingItemScore, so three apples give 1x, 2x and 3x.
		int fallingItemCount = 0;
		for(int i=0;i < table.size.dimensions.y;i++) 
		{
			n = table.numbers[i, (int)table.size.dimensions.x-1];
			// An apple still held in a destructible is not taken out.
			if(n.HasSpecial(Number.eSpecial.falling_item)
				&& !n.HasSpecial(Number.eSpecial.destructible_1) 
				&& !n.HasSpecial(Number.eSpecial.destructible_2) 
				&& !n.HasSpecial(Number.eSpecial.destructible_3) 
				&& !n.HasSpecial(Number.eSpecial.destructible_4) 
				&& n.cell.j == (int)table.size.dimensions.x-1)
			{
				yield return StartCoroutine(n.Anim_Hide(false));
				n.RemoveSpecial(Number.eSpecial.falling_item);
				hasDestructible.Remove(n);
				if(appleGoal != null)
				{
					appleGoal.value++;
					n.CreateFallingItemCompleteEffect();
                    SoundManager.Instance.Play(SoundManager.eSfx.Success);
					AchievementData.ApplesFallen++;
					PluginManager.social.ReportAchievement(eAchievement.Fall, AchievementData.ApplesFallen / 5.0f * 100.0f);
					PluginManager.social.ReportAchievement(eAchievement.NewtonsApple, AchievementData.ApplesFallen / 20.0f * 100.0f);
					PluginManager.social.ReportAchievement(eAchievement.GravityLaw, AchievementData.ApplesFallen / 50.0f * 100.0f);
					
					Vector3 toPos;
					if(gui.GetScorePos(LevelData.LevelGoal.eType.CollectApple, out toPos))
					{
						ScoreAddEffect scoreEffect = Gamelogic.Instance.GetScoreAddEffect();
						if(scoreEffect != null)
						{
							scoreEffect.DoAnim(n.transform.position, toPos, new Color(0.7f, 0.2f, 0.2f));
						}
					}
					gui.RefreshGoals(goals);
				}
				n.isPlayedNow = true;
				fallingItemCount++;
				int score = GameDatas.FallingItemScore*fallingItemCount;
				AddScore(score);
				gui.ShowScore(score, n.gameObject);
				
				// The apple's cell now counts as played, so apples behind it can move into it.
				List<Number> a = new List<Number>();
				a.Add(n);
				yield return StartCoroutine(Conn_UpdateFallingItems(a, type));
			}
		}
		// Moved apples go to Conn_ChangeNumbers, which refills only those that are no longer
		// visible.
		StartCoroutine(Conn_ChangeNumbers(fallingItems, eConnectionType.normal));
	}
	
	/// <summary>
	/// Moves one apple forward along j over played cells until the next cell is unplayed, an apple
	/// or a destructible, and returns false if it cannot move at all. Example: an apple at j 2 with
	/// j 3 and 4 played and j 5 unplayed ends at j 4, and the cells from 3 and 4 shift back to 2
	/// and 3.
	/// </summary>
	bool MoveFallingItem(Number n)
	{
		int x = n.cell.i;
		int y = n.cell.j;
		Number n1;
		// Stops at the last column, so y never passes x-1.
		for(;y < table.size.dimensions.x-1;y++)
		{
			n1 = table.numbers[n.cell.i, y+1];
			if(!n1.isPlayedNow || n1.HasOnlySpecial(Number.eSpecial.falling_item)
				|| n1.HasSpecial(Number.eSpecial.destructible_1) 
				|| n1.HasSpecial(Number.eSpecial.destructible_2) 
				|| n1.HasSpecial(Number.eSpecial.destructible_3)
				|| n1.HasSpecial(Number.eSpecial.destructible_4))
			{
				break;
			}
		}
		if(y == n.cell.j) //ures cellend nem mozdul
		{
			return false;
		}
		// Counts moved apples for the current pass.
		movedFallingItems ++;
		Number n2;
		int startY = n.cell.j;
		// Swaps the apple one step at a time with the cell ahead, updating both cell indices and
		// table entries so the table stays consistent.
		for(int i=startY;i < y;i++)		//az alatta levo atmegy a helyere
		{
			n1 = table.numbers[x, i];
			n2 = table.numbers[x, i+1];
			
			n1.cell = new CellIndex(x, i+1);	//cell index csere
			n2.cell = new CellIndex(x, i);
			
			table.numbers[x, n1.cell.j] = n1;
			table.numbers[x, n2.cell.j] = n2;

			// A vertical_way marker stays at its board position instead of travelling with the
			// swapped cell.
			if(n1.HasSpecial(Number.eSpecial.vertical_way) && !n2.HasSpecial(Number.eSpecial.vertical_way))
			{
				n1.RemoveSpecial(Number.eSpecial.vertical_way);
				n2.AddSpecial(Number.eSpecial.vertical_way);
			}else if(n2.HasSpecial(Number.eSpecial.vertical_way) && !n1.HasSpecial(Number.eSpecial.vertical_way))
			{
				n2.RemoveSpecial(Number.eSpecial.vertical_way);
				n1.AddSpecial(Number.eSpecial.vertical_way);
			}
		}
		
		// Only the apple is animated; the cells it passed snap straight to their new positions.
		StartCoroutine(AnimateFallingItem(n, table.GetNumberPos(x, n.cell.j)));
		
		for(int i=startY;i <= y;i++)
		{
			n1 = table.numbers[n.cell.i, i];
			if(!n1.HasSpecial(Number.eSpecial.falling_item))
			{
				n1.SetPosition(table.GetNumberPos(n1.cell.i, n1.cell.j));
			}
		}
					
		return true;
					
	}
	
	/// <summary>
	/// Animates an apple to its new position while counting itself in waitingForFallinItems, and
	/// adds a short pause when the apple arrives at the last column.
	/// </summary>
	IEnumerator AnimateFallingItem(Number n, Vector3 pos)
	{
		waitingForFallinItems ++;
		yield return StartCoroutine(n.MoveTo(pos));
		if(n.cell.j == table.size.dimensions.x-1)
		{
			yield return new WaitForSeconds(0.1f);
		}
		waitingForFallinItems --;
	}
	
	/// <summary>
	/// Adds a new apple from the first apple generator with a count left, when the level has a
	/// CollectApple goal, the board is below its apple cap and the apples needed are not already on
	/// it.
	/// </summary>
	IEnumerator Conn_UpdateFallingItemGenerating()
	{
		LevelData.LevelGoal appleGoal = null;
	
		foreach(LevelData.LevelGoal goal in goals)
		{
			if(goal.type == LevelData.LevelGoal.eType.CollectApple)
			{
				appleGoal = goal;
				break;	
			}
		}
		
		if(appleGoal == null)
		{
			yield break;	
		}
		foreach(SpecialItemToGenerate item in specialItemsToGenerate)
		{
			if(item.countGenerate > 0 && item.special == Number.eSpecial.falling_item)
			{
				// Cap of one apple per 15 cells, at least one; a 20 by 4 board allows 5.
				int maxItemsOnTable = Mathf.Max((int)(table.size.dimensions.x * table.size.dimensions.y) / 15, 1);
				int itemsOnTable = 0;
				
				for(int i=0;i < table.size.dimensions.y;i++) 
				{
					for(int j=0;j < table.size.dimensions.x;j++) 
					{
						if(table.numbers[i, j].HasSpecial(Number.eSpecial.falling_item))
						{
							itemsOnTable ++;	
						}
					}
				}
				 
				// Besides the cap, the chance falls with the apples on board: with 0 or 1 present
				// a spawn always happens, with 2 it happens when Random.value is below 0.81.
				if(itemsOnTable < maxItemsOnTable && appleGoal.value + itemsOnTable < appleGoal.target
					&& Random.value - 0.01f < 1 - (itemsOnTable-1) * 0.2f)	//szintenkent csokkeno enyhe privilegializas
				{
					List<Number> availableNumbers = new List<Number>();
					int row = 0;
					// Looks for plain cells in the lowest j column that has any, skipping the last
					// row i.
					while(availableNumbers.Count == 0 && row < table.size.dimensions.x)
					{
						for(int i=0;i < table.size.dimensions.y-1;i++) 
						{
							if(table.numbers[i, row].special == Number.eSpecial.none)
							{
								availableNumbers.Add(table.numbers[i, row]);
							}
						}	
						row++;
					}
					if(availableNumbers.Count > 0)
					{
						Number n = availableNumbers[Random.Range(0, availableNumbers.Count)];
						ScoreAddEffect scoreEffect = Gamelogic.Instance.GetScoreAddEffect();
						Vector3 toPos;
						if(scoreEffect != null && gui.GetScorePos(LevelData.LevelGoal.eType.CollectApple, out toPos))
						{
							// The marker flies from the goal icon to the cell, the reverse of a
							// collected apple.
							scoreEffect.DoAnim(toPos, n.transform.position, new Color(0.7f, 0.2f, 0.2f));
						}
						item.countGenerate--;
						
						yield return StartCoroutine(n.Anim_Hide(false));
						n.Set(0, Number.eSpecial.falling_item);
						Debug.Log("SET APPLE - " + item.countGenerate);
					}
				}
				break;
			}
		}
		
		yield break;
	}
	
	
	/// <summary>
	/// destructible_1 cells seen after the current move's chain was scored; apples may not move
	/// into them during this move, and the list is cleared when the board settles.
	/// </summary>
	List<Number> hasDestructible = new List<Number>();
	/// <summary>
	/// Resolves a group of cleared cells. It marks them played, plays their effects and scores
	/// them, updates goals, breaks destructibles, slides apples, refills cells and settles moves.
	/// Blaster and bomb chains started from Conn_OnSpecialItemUsed call this again, and the busy
	/// counter makes only the last call to finish run the closing block. That block checks for a
	/// win, ticks bombs, spawns blasters and bombs, sets the next tutorial step and decides fail,
	/// out of moves, game over or the next move.
	/// </summary>
	IEnumerator HandleConnection(List<Number> conn, eConnectionType type)
	{
		Debug.Log("ACCEPT CONNECTION - " + type + " " + conn.Count);
		EnableInput(false);
		gui.ShowTutorialHand(null);
		connectionsInProgress++;
		
		// Copied before the first yield, so the caller may clear its list right after starting
		// this coroutine.
		List<Number> connection = new List<Number>(conn);			//gyuruzik
		
		// A new normal chain resets the outcome, so a fail state recorded earlier, for example by
		// the auto shuffle, is overwritten here.
		if(type == eConnectionType.normal)
		{
			gameOverState = eGameOverState.none;
			lastNormalConnectionLength = connection.Count;
			
			Conn_UpdateAchievements(connection);
		}
		if(type == eConnectionType.bomb_explosion)
		{
			gameOverState = eGameOverState.fail_bomb_explosion;
		}
		
		// A shown tutorial popup is closed first, with a half-second wait.
		if(GUI2D.Instance.guiTutorialSimplePopup.isShown)
		{
			GUI2D.Instance.guiTutorialSimplePopup.RestoreObjects(false);
			Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiTutorialSimplePopup.Hide());	
			gui.ShowTutorialHand(null);
			yield return new WaitForSeconds(0.5f);
		}
		
		bool wasJoker = false;
		// Marking cells played is what later passes use to find cells to refill and apples' free
		// space.
		for(int i=0;i < connection.Count;i++)
		{
			connection[i].isPlayedNow = true;
			connection[i].Select();
			
			if(type == eConnectionType.powerup_hammer)
			{
				connection[i].CreateHammerBlast();
			}
			if(type == eConnectionType.normal && connection[i].HasSpecial(Number.eSpecial.helper_joker))
			{
				AchievementData.JokersChained ++;
				wasJoker = true;
			}
		}
		
		if(wasJoker)
		{
			PluginManager.social.ReportAchievement(eAchievement.ConnectorLvl1, AchievementData.JokersChained / 5.0f * 100.0f);
			PluginManager.social.ReportAchievement(eAchievement.ConnectorLvl2, AchievementData.JokersChained / 20.0f * 100.0f);
			PluginManager.social.ReportAchievement(eAchievement.ConnectorLvl3, AchievementData.JokersChained / 50.0f * 100.0f);
		}
		
		Conn_PlaySound(type, connection.Count);
		
		// Bomb explosions skip per-cell effects and scoring; their wave is handled by
		// Conn_ChangeNumbers later.
		if(type != eConnectionType.bomb_explosion)
		{
			for(int i=0;i < connection.Count;i++)	//Animaciok - kiemelkedes,oltozes  + speciális itemok
			{
				n = connection[i];
				
				if(n.CanAddScore())
				{
					// Flying score markers are skipped on level index 0 until the second move.
					if(levelData.levelIdx > 0 || playerMoves > 1)
					{
						Vector3 toPos;
						if(gui.GetScorePos(LevelData.LevelGoal.eType.CountTo, out toPos))
						{
							ScoreAddEffect scoreEffect = Gamelogic.Instance.GetScoreAddEffect();
							if(scoreEffect != null)
							{
								scoreEffect.DoAnim(n.transform.position, toPos, n.numValue);
							}
						}
						if((n.numValue == 0 && gui.GetScorePos(LevelData.LevelGoal.eType.CollectNumber0, out toPos))
						|| (n.numValue == 1 && gui.GetScorePos(LevelData.LevelGoal.eType.CollectNumber1, out toPos))
						|| (n.numValue == 2 && gui.GetScorePos(LevelData.LevelGoal.eType.CollectNumber2, out toPos))
						|| (n.numValue == 3 && gui.GetScorePos(LevelData.LevelGoal.eType.CollectNumber3, out toPos))
						|| (n.numValue == 4 && gui.GetScorePos(LevelData.LevelGoal.eType.CollectNumber4, out toPos))
						|| (n.numValue == 5 && gui.GetScorePos(LevelData.LevelGoal.eType.CollectNumber5, out toPos))
						|| (n.numValue == 6 && gui.GetScorePos(LevelData.LevelGoal.eType.CollectNumber6, out toPos))
						|| (n.numValue == 7 && gui.GetScorePos(LevelData.LevelGoal.eType.CollectNumber7, out toPos))
						|| (n.numValue == 8 && gui.GetScorePos(LevelData.LevelGoal.eType.CollectNumber8, out toPos))
						|| (n.numValue == 9 && gui.GetScorePos(LevelData.LevelGoal.eType.CollectNumber9, out toPos)))
						{
							ScoreAddEffect scoreEffect = Gamelogic.Instance.GetScoreAddEffect();
							if(scoreEffect != null)
							{
								scoreEffect.DoAnim(n.transform.position, toPos, n.numValue);
							}
						}
						if(n.IsBlaster() && gui.GetScorePos(LevelData.LevelGoal.eType.CollectBlaster, out toPos))
						{
							ScoreAddEffect scoreEffect = Gamelogic.Instance.GetScoreAddEffect();
							if(scoreEffect != null)
							{
								scoreEffect.DoAnim(n.transform.position, toPos, new Color(0.6f, 0.7f, 0.2f));
							}
						}
					}
				}
				// Each cell's own OnConnected runs in turn, one cell at a time.
				yield return StartCoroutine(n.OnConnected());
			}
			Conn_AddScore(connection, type);
						
			// Goals are counted from every played cell on the board, which includes cells cleared
			// by blasters triggered inside this move.
			if(type == eConnectionType.normal || type == eConnectionType.powerup_hammer)
			{
				List<Number> justPlayed = new List<Number>();
				for(int i=0;i < table.size.dimensions.y;i++) 
				{
					for(int j=0;j < table.size.dimensions.x;j++) 
					{
						n = table.numbers[i, j];
						if(n.isPlayedNow)
						{
							justPlayed.Add(n);	
						}
						if(n.HasSpecial(Number.eSpecial.destructible_1))
						{
							hasDestructible.Add(n);
						}
					}
				}
				Conn_RefreshCountGoals(justPlayed, type);
			}
		}
		
		// Combo messages for the 2nd, 3rd and 4th or later blaster chain in one busy period.
		if(gameOverState == eGameOverState.none)
		{
			if(type == eConnectionType.helper_blast_line || type == eConnectionType.helper_blast_round)
			{
				blasterConnectionCount ++;
				if(blasterConnectionCount == 2)
				{
					gui.AddIngameMessage(GUI_IngameMessage.eType.blasterception_small);	
				}else if(blasterConnectionCount == 3)
				{
					gui.AddIngameMessage(GUI_IngameMessage.eType.blasterception_big);	
				}else if(blasterConnectionCount >= 4)
				{
					gui.AddIngameMessage(GUI_IngameMessage.eType.blaster_master);	
				}
			}
		}
		
		if(type == eConnectionType.normal)
		{
			gui.OnConnectionEnd();	
		}
		if(type == eConnectionType.normal)
		{
			yield return new WaitForSeconds(0.5f);
		}
		
		// Destructibles react only to normal chains.
		if(type == eConnectionType.normal)
		{
			yield return StartCoroutine(Conn_UpdateDestructiblesAfterMove(connection, type));	
		}
			
		// Blaster and bomb chains leave apples for the outer move.
		if(type != eConnectionType.bomb_explosion 
			&& type != eConnectionType.helper_blast_line
			&& type != eConnectionType.helper_blast_round)	//frissen lepettek leesnek
		{
			bool hasFalling = false;
			List<Number> justPlayed = new List<Number>();
			for(int i=0;i < table.size.dimensions.y;i++) 
			{
				for(int j=0;j < table.size.dimensions.x;j++) 
				{
					n = table.numbers[i, j];
					if(n.HasOnlySpecial(Number.eSpecial.falling_item))
					{
						hasFalling = true;
					}
					// Apples already in the last column are passed in as well, so they get scored
					// even when no cell next to them was cleared.
					if(n.isPlayedNow || (n.HasOnlySpecial(Number.eSpecial.falling_item) && n.cell.j == table.size.dimensions.x-1))
					{
						justPlayed.Add(n);	
					}
				}
			}
			if(hasFalling)
			{
				yield return new WaitForSeconds(0.5f);
			}
			yield return StartCoroutine(Conn_UpdateFallingItems(justPlayed, type));
		}
		
		// Deselecting the cells gives them their normal look again.
		for(int i=0;i < connection.Count;i++) //1nek latszik	- kiemelkdes vissza
		{
			connection[i].DeSelect();
		}
		if(type == eConnectionType.bomb_explosion)
		{
			yield return StartCoroutine(Conn_ChangeNumbers(connection, type));
		}
		
		if(type == eConnectionType.normal)	//mozgo animaciok
		{
			yield return StartCoroutine(Conn_DecreaseMoveCount(connection, type));
		}
		
		if(type == eConnectionType.normal || type == eConnectionType.powerup_hammer)
		{
			yield return StartCoroutine(Conn_UpdateFallingItemGenerating());	
		}
		
		// The closing block runs only for the call that brings the counter to 0, after every
		// nested chain has finished.
		connectionsInProgress--;
		if(connectionsInProgress == 0)
		{
			blasterConnectionCount = 0;
			if(type == eConnectionType.normal)
			{
				// A normal move waits until every running bomb explosion has finished.
				while(bombExplosionsInProgress > 0)
				{
					yield return 0;	
				}
			}
			// After a bomb explosion played cells are not refilled, since the wave turned them
			// into walls.
			if(gameOverState != eGameOverState.fail_bomb_explosion)
			{
				for(int i=0;i < table.size.dimensions.y;i++) 
				{
					for(int j=0;j < table.size.dimensions.x;j++) 
					{
						n = table.numbers[i, j];
						if(n.isPlayedNow &&!n.HasSpecial(Number.eSpecial.falling_item))
						{
							ChangeNumber(n, Number.eSpecial.none, 0);
							StartCoroutine(n.Anim_Show());
							n.isPlayedNow = false;
							yield return new WaitForSeconds(0.02f);
						}
					}
				}
			}
			// A finished level becomes a success here, even when the same move also used the last
			// move.
			if(IsFinished())
			{
				gameOverState = eGameOverState.success;	
			}
			
			//3. osszes animacio befejezodott
			
			hasDestructible.Clear();
			
			// Bombs tick only while the level is unfinished, so a winning move cannot trigger a
			// bomb loss.
			if(!IsFinished())
			{
				yield return StartCoroutine(Conn_UpdateBombsAfterMove(connection, type));
			}
			
			// Blasters and new bombs are placed only when this busy period included a normal chain
			// and no bomb exploded.
			if(lastNormalConnectionLength > 0 && gameOverState != eGameOverState.fail_bomb_explosion)
			{
				yield return StartCoroutine(Conn_CreateBlasters(lastNormalConnectionLength));
				lastNormalConnectionLength = 0;
				
				yield return StartCoroutine(Conn_CreateSpecialItemToGenerateBombs());
			}

			if(type == eConnectionType.normal)
			{
				yield return new WaitForSeconds(0.25f);
			}
			
			// The next tutorial step is keyed by the updated playerMoves.
			if(gameOverState == eGameOverState.none)
			{
				SetTutorialFixConnection(playerMoves);
				yield return GUI2D.Instance.StartCoroutine(gui.ShowTutorial(levelData, playerMoves));
			}
			
			// GameOver clears inited, so a round already ended elsewhere skips the final checks.
			if(inited)
			{
				int numCount = GetPlayableNumberCount();
				// With two or fewer playable cells and no pair left, the round fails instead of
				// shuffling forever.
				if(numCount <= 2 && !HasAvailableConnection() && gameOverState == eGameOverState.none)
				{
					gameOverState = eGameOverState.fail_no_available_connections;
				}
				
				// With no outcome yet, running out of moves leads to the out-of-moves popup
				// instead of GameOver, so extra moves can still be added.
				if(gameOverState == eGameOverState.none)
				{
					if(moves == 0)
					{
						StartCoroutine(OnNoMoreMoves());
						yield break;
					}
				}else
				{
					StartCoroutine(GameOver(gameOverState));
					yield break;	
				}
				
				// Only a move that ends with the round still going re-enables input and checks for
				// a board with no pair.
				CheckForAutoShuffle();
				
				EnableInput(true);
			}
		}
	}
	
	/// <summary>
	/// Plays the blast effect on each listed cell except walls and apples, 0.05 seconds apart; the
	/// wait happens for skipped cells too.
	/// </summary>
	IEnumerator PlayBlastEffect(List<Number> nums)
	{
		foreach(Number n in nums)
		{
			if(!n.HasSpecial(Number.eSpecial.wall) && !n.HasSpecial(Number.eSpecial.falling_item))
				n.PlayBlasterExplosion();
			yield return new WaitForSeconds(0.05f);
		}
	}
}
