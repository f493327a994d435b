// Named by a `using` in Interface_MainGame; holds none of the types it uses.
namespace Game.Enemy.Data { }
