/*
 * Shows the player's sign points as "X{n}" while a sign event exists and otherwise destroys its
 * object. It subscribes to OnDataChanged in Start, unsubscribes in OnDestroy and redraws only on a
 * "SignPoints" change.
 */
using Assets.Farm.Scripts.Data;
using JallaRio.ServiceClient.Models;
using UnityEngine;
using UnityEngine.UI;

    public class BtnSignPointsController : MonoBehaviour
    {
        private Text _amount;

        private void Start ()
        {
            var sign = GameDataManager.GetSignEvent();
            
            if(sign != null)
            { 
                GameDataManager.OnDataChanged += OnDataChanged;
                _amount = transform.Find("Amount").GetComponent<Text>();
                _amount.text = string.Format("X{0}", GameDataManager.MyGameData.SignPoint);
            }
            else
            {
                Destroy(this.gameObject);
            }
        }

        private void OnDestroy()
        {
            // Removing a handler that was never added is a no-op for C# events, so the path where
            // Start destroyed the object needs no check.
            GameDataManager.OnDataChanged -= OnDataChanged;
        }

        public void OnDataChanged(string propertyName)
        {
            if(propertyName == "SignPoints")
                _amount.text = string.Format("X{0}", GameDataManager.MyGameData.SignPoint);
        }
    }
