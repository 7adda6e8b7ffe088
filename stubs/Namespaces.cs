// Namespaces that only a `using` in the launcher names; nothing of them is called, so each is empty.
namespace SFB { }
namespace SimpleJSON { }
namespace RosBridgeClient { }
namespace Amazon.CognitoIdentity { }
namespace UnityEngine.SceneManagement { }
