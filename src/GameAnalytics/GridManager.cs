using UnityEngine;

namespace GameAnalytics
{
}
