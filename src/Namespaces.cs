// Namespaces that the game's files name in a `using` but that hold none of the types they use.
namespace Game.Enemy.Data { }
namespace General.Data { }
namespace General.Items { }
namespace General.Managers { }
namespace Network { }
namespace Online.Proto { }
namespace Online.Tips { }
namespace Samples.Boss.ChangeScene { }
