/// <summary>
/// Game-wide enumerations for collider shapes, slashes, stars, obstacles, bonuses, bosses,
/// boosters, modes, tutorials, popups, currencies and badge states. Several are saved as plain
/// integers in level XML: LevelStarData writes StarType and StarAngleType, LevelObstacleData writes
/// ObstacleType and MoveableRotateType, LevelBossData writes BossType and LevelBonusData writes
/// BonusType, so their numbers must stay fixed for saved levels to load as before. Enums without
/// explicit values are numbered from zero in declaration order.
/// </summary>
public enum ShapeColliderType
{
	None,
	BoxCollider,
	MeshCollider
}

public enum SlashType
{
	Normal,
	PowerSlash,
	BossMid,
	BossHi
}

public enum StarType {
	None						= 0,
	Standard					= 1,
	Fast						= 2,
	Big							= 3,
	Ghost						= 4,
	Doom						= 5,
	Comet						= 6,
	Mother						= 7,
	Bamboo						= 8,
	Saw							= 9,
	Dragon						= 10,
	/// <summary>
	/// Child kinds are numbered from 100, leaving 11 to 99 without values.
	/// </summary>
	MotherChild					= 100,
	CometChild					= 101,
	DoomChild					= 102,
	DragonChild					= 103,
}

public enum StarStatus {
	Normal						= 0,
	Freezed						= 1,
	Kicked						= 2,
	Changing					= 3,
}

public enum ObstacleType {
	None						= 0,
	Iron						= 1,
	FlatIron					= 2, // cloud	
	Wood						= 3,
}

public enum ObstacleStatus {
	Normal						= 0,
	Kicked						= 1,
}

public enum MoveableRotateType {
	DoNotRotate					= 0,
	CW							= 1,
	CCW							= 2,
	ByPath						= 3,
	PinponOnPath				= 4,
	ReversePinponOnPath			= 5,	
}

public enum StarAngleType {
	Random						= 0,
	Range						= 1,
	Particular					= 2,
}

public enum BonusType {
	None						= 0,
	Bomb						= 1,
	Buddha						= 2,
	Shield						= 3,
	Ice							= 4,
	Bamboo						= 5,
}

public enum LevelMode {
	Casual						= 0,
	Ninja						= 1,	
}

public enum GameMode {
	Standard					= 0,
	Boss						= 1,
}

public enum BossType {
	None						= 0,
	Smoke						= 1,
	Time						= 2,
	Iron						= 3,
}

public enum TutorialType {
	None						= 0,
	Slash						= 1,
	FirstBonus					= 2,
	IceBonus					= 3,
	BambooStar					= 4,
	NinjaMode					= 5,
	Cloud						= 6,
	SmokeBomb					= 7,
	PowerSlash					= 8,
}

/// <summary>
/// Implicit values 0 to 4 follow declaration order, so inserting or reordering members changes
/// them.
/// </summary>
public enum GameStatus
{
	Initializing,
	Starting,
	Playing,
	LevelCompleted,
	GameOver
}

public enum BoosterType {	// do not change
	None						= 0,
	Bomb						= 1,
	PowerSlash					= 2,
	Shield						= 3,
	Thunderbolt					= 4,
	DragonBreath				= 5,
	ExtraSlash					= 6,
	ExtraBamboo					= 7,
}

public enum HullType
{
	FastHull,
	LegacyHull
}

public enum DecalStatus {
	Normal						= 0,
	Kicked						= 1,
}

public enum DecorativeObjectStatus {
	Normal						= 0,
	Kicked						= 1,
}

public enum PlantAnimFace {
	Top 						= 0,
	Left						= 1,
	Right						= 2,
}

public enum PopupContentStatus {
	WillEnterScreen				= 0,	// 뷰포트 오른쪽에 와서, 들어오기 시작
	Visible						= 1,	// 팝업이 화면에 표시됨
	WillExitScreen				= 2,	// 팝업이 나가기 시작
	Invisible					= 3		// 팝업이 화면에서 숨겨지고, 리소스가 언로딩되는 시점
}

public enum CoinType {
	Soft						= 0,
	Hard						= 1,
}

public enum PopupType {
	Small						= 0,
	Medium						= 1,
	Big							= 2,
	Transparent					= 3,
}

public enum IconBadgeType {
	None						= 0,
	Number						= 1,
	Ok							= 2,
	Failed						= 3,
}
