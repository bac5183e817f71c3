using UnityEngine;
using UnityEngine.Networking;

// 龙焰：战士的反击与冲锋只按类型识别它
public class DragonFire : NetworkBehaviour
{
}
