/*
 * Drives one draggable animal icon in the store list. The player lifts it out of the scroll view,
 * it follows the pointer on the root canvas, and on release a raycast into the 3D scene tries to
 * buy the animal into the pen it was dropped on. On the first drag frame the icon remembers its
 * parent and closes the store. On pointer up it returns to that parent and its fixed slot
 * position, and the store reopens on this animal. BuyAnimal checks the building type, picks a
 * price tier, charges money, then spawns the animal and registers it with the pen's
 * AnimalAIManager and the saved game data. Locking turns the component off through Update, and
 * Initialize turns it back on only while it is unlocked.
 */
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using JallaRio.Components;
using JallaRio.Controllers;
using JallaRio.Data;
using JallaRio.Framework.Manager;
using JallaRio.Manager;
using Language;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UUNI.Utilities;
[RequireComponent(typeof(Image))]
public class AnimalIconController : MonoBehaviour,IPointerDownHandler, IPointerUpHandler,IDragHandler
{
    public bool Selected;
    public RectTransform content;
    public ScrollRect sr;
    public int AnimalID;
    private RectTransform _rt;
    private Canvas _canvas;
    /// <summary>
    /// Slot position the icon snaps back to after every release.
    /// </summary>
    private static readonly Vector2 OPosi = new Vector2(211, 7);
    private bool _locked;
    private bool _preview = false;
    private Ray _ray;
    private RaycastHit _hit;
    private Transform _parent;
    private Image _icon;
    /// <summary>
    /// Remembered grey state, so a SetGrey call made before the Image is fetched still takes effect
    /// once Initialize runs.
    /// </summary>
    private bool iconGray = false;

    private void Start()
    {
        _canvas = GetComponentInParent<Canvas>();
        _rt = GetComponent<RectTransform>();
        _icon = GetComponent<Image>();
        // The sprite name is built from AnimalID, so AnimalID must be set before Start runs.
        _icon.sprite = PrefabManager.AbInstantiate<Sprite>("AnimalsIcon", "animals_" + AnimalID,
                    "Icons/AnimalsIcon/animals_" + AnimalID);
    }

    public void Initialize()
    {
        // Covers a call that arrives before Start has fetched the Image; the stored grey flag is
        // then reapplied.
        if (_icon == null)
        {
            _icon = GetComponent<Image>();
            _icon.sprite = PrefabManager.AbInstantiate<Sprite>("AnimalsIcon", "animals_" + AnimalID,
                       "Icons/AnimalsIcon/animals_" + AnimalID);
        }
        SetGrey(iconGray);


        if (!_locked)
        {
            enabled = true;
        }
    }

    void Update()
    {
        // Lock sets enabled to true so this runs once and switches the component off; under
        // Unity's EventSystem a disabled behaviour gets no pointer or drag events, so a locked
        // icon cannot be dragged.
        if (_locked)
        {
            enabled = false;
        }
    }

    public void Lock()
    {
        _locked = true;
        enabled = true;
    }


    public void UnLock()
    {
        _locked = false;
        SetGrey(false);
    }

    public void SetGrey(bool grey)
    {
        iconGray = grey;
        if (_icon != null)
        {
            if (grey)
            {
                _icon.GreyOut();
            }
            else
            {
                _icon.UnGreyOut();
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        Selected = true;
        _preview = false;

        // Before the guide is over a press only marks the icon selected; after it, the press also
        // hides the parent item's NewTag badge.
        if (GameDataManager.MyGameData.CurrentGuideStateNew != GuideState.GuideOver) return;

        transform.parent.GetComponent<AnimalUIController>().NewTag.gameObject.SetActive(false);
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Moves the origin from the screen corner to the canvas centre, converts to canvas units
        // and adds a fixed offset. For example, on a 1920x1080 screen with scale factor 1, a
        // pointer at (960, 540) gives (-15, 30).
        _rt.anchoredPosition = (eventData.position + new Vector2(-Screen.width * 0.5f, -Screen.height * 0.5f)) / _canvas.scaleFactor + new Vector2(-15, 30f);

        // Only the first drag event of a gesture reparents; _preview stays true until pointer up.
        if (_preview) return;
        _parent = transform.parent;
        TouchController.Init.CloseStore(true);
        _preview = true;
        // Moving to the canvas root lifts the icon out of the scroll view; worldPositionStays
        // false keeps the anchoredPosition just set.
        transform.SetParent(_canvas.transform, false);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Selected = false;

        _ray = Camera.main.ScreenPointToRay(eventData.position);
        // Casts up to 300 units against a single layer: layer 11 once the guide is over, otherwise
        // layer 19.
        if (Physics.Raycast(_ray, out _hit, 300, 1 << (GameDataManager.MyGameData.CurrentGuideStateNew == GuideState.GuideOver ? 11 : 19)))//1 << 11  Buildings LayerMask
        {
            BuildingProperty bp = _hit.collider.gameObject.GetComponent<BuildingProperty>();
            BuyAnimal(bp);
        }
        else
        {
            MessageBox.Show(LanguageService.GetFromFile("UI", "AnimalInvalidPosition", "Please put the aniaml in the right place"));
        }
        // On every release, hit or miss, the slot position, elastic scrolling and original parent
        // are restored, then store tab 1 reopens on this animal.
        _rt.anchoredPosition = OPosi;
        sr.movementType = ScrollRect.MovementType.Elastic;
        if (_preview)
        {
            _preview = false;
            transform.SetParent(_parent, false);
        }
        TouchController.Init.OpenStore(1, AnimalID);
    }

    void BuyAnimal(BuildingProperty bp)
    {
        LivestockConfig lc = ConfigModel.LivestockConfigs[AnimalID];
        // The hit building's id must match the livestock's configured pen building; any other
        // building shows the position message.
        if (bp.Id == lc.Building)
        {
            Transform animalContent = _hit.collider.transform.FindChild("AnimalContent");
            // The price tier counts every owned animal of this id across the game, not just this
            // pen. With capacity 4, owning 0 to 3 costs Fee1, 4 to 7 costs Fee2, and 8 or more
            // costs Fee3.
            int capacity = ConfigModel.BuildingConfigs[ConfigModel.LivestockConfigs[AnimalID].Building].Capacity;
            int animalCount = GameDataManager.GameData.Animals.Count(a => a.Id == AnimalID); ;
            int price = lc.Fee1;
            if (animalCount + 1 > capacity * 2)
            {
                price = lc.Fee3;
            }
            else if (animalCount + 1 > capacity)
            {
                price = lc.Fee2;
            }

            // Room is judged by the children under this pen's AnimalContent, a different count
            // from the one used for the price.
            if (animalContent.childCount < capacity)
            {
                // If failed to pay coins, nothing happened.
                if (GameDataManager.Consume(CurrencyType.Money, price, ExchangeType.BuyAnimal))
                {
                    AnalyticsManager.BuyFromStoreEvent(3, AnimalID, 1, price);

                    Debugger.Debug("AnimalID" + AnimalID.ToString());

                    AnimalData animal = new AnimalData
                    {
                        BGid = bp.BGid,
                        Id = AnimalID,
                        State = AnimalState.Hunger
                    };

                    // Pens whose first unlock value is 20 or more load from the level20 bundle
                    // path; all others load from level1.
                    int unlock = ConfigModel.BuildingConfigs[ConfigModel.LivestockConfigs[AnimalID].Building].Unlock[0];
                    string lowerAnimalLayer = string.Format("level{0}/animalsprefabs/animal_{1}", unlock >= 20 ? 20 : 1, AnimalID);
                    GameObject animalObj = PrefabManager.AbInstantiate<GameObject>(lowerAnimalLayer, "animal_" + AnimalID,
                                               "animalsprefabs/animal_" + AnimalID);
                    // The animal stands at the hit point's x and z but at the pen's own height;
                    // its local position under AnimalContent is what gets saved.
                    animalObj.transform.position = new Vector3(_hit.point.x, _hit.collider.transform.position.y, _hit.point.z);
                    animalObj.transform.SetParent(animalContent);
                    animal.WPos = animalObj.transform.localPosition;

                    AnimalController animalC = animalObj.GetComponent<AnimalController>();
                    animalC.ProductID = lc.Product;
                    animalC.FodderID = lc.Fodder;

                    animalC.PenBuildingProperty = bp;
                    animalC.AnimalAiManager = bp.GetComponent<AnimalAIManager>();
                    // Joining the pen's AnimalList lets AnimalAIManager find this animal for
                    // movement and overlap handling.
                    animalC.AnimalAiManager.AnimalList.Add(animalC);
                    animalC.Initialize(animal);
                    animalC.Wander();

                    // The saved record is added only after the coins were taken and the scene
                    // object exists.
                    GameDataManager.GameData.Animals.Add(animal);//BGid Id WPos  State

                    CollectionUIAnimationController.PlayConsumeCoinsAnimation(animalObj.transform.position, price);
                }
            }
            else
            {
                MessageBox.Show(LanguageService.GetFromFile("UI", "AnimalFull", "This pen is full of aniamls"));
            }
        }
        else
        {
            MessageBox.Show(LanguageService.GetFromFile("UI", "AnimalInvalidPosition", "Please put the aniaml in the right place"));
        }
    }
}
