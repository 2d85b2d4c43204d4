/*
 * Declares the BonusManager class, which holds no fields, methods or state of its own.
 */
using BarnStory.ProtoData;
using BarnStory.ProtoData.Serializers;
using Facebook.Unity;
using JallaRio.AssetFrameWork;
using JallaRio.ServiceClient;
using ProtoCoder.Protodata;
using UnityEngine;
using Debug = UUNI.Utilities.Debugger;
using UnityThreadHelper = ProtoCoder.Protodata.UnityThreadHelper;

public class BonusManager
{
}
