/*
 * Declares an empty MonoBehaviour component with no fields and no methods.
 */
using Api;
using Api.Types;
using AR;
using AR.Utils;
using Assets.Scripts.UI;
using BestHTTP;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Api
{
    class ApiHandler : MonoBehaviour
    {
    }
}
