/*
 * Runs the player character. On the owning client each frame it handles Rigidbody movement and
 * jumps, hovering and clicking on Interactables, and the keys and mouse actions that start, place,
 * rotate or cancel objects through game.objectPlacementManager. Warmth, wetness, health and food
 * change only in TickUpdate, which is called from outside; it ends by refreshing the HUD widgets
 * found in InitializeUI. Position is synced by hand over Mirror: the owner sends its position
 * after moving far enough, the server stores it in syncPos, and copies without authority ease
 * toward it. Remote copies are made kinematic, so only that easing moves them.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Player : NetworkBehaviour {
    public Game game;

    public GameObject chunk;
    private Rigidbody rigidBody;
    private Transform cam;
    public float movementSpeedModifier = 1; // 1 == 100%
    public float cameraDistance = 20;
    /// <summary>
    /// A full axis value with movementSpeedModifier 1 gives 10 units per second along that axis.
    /// </summary>
    private float MOVEMENT_SPEED_CONSTANT = 10;

    public Vector3 spawnPoint = new Vector3(0, 0, 0);

    [SyncVar]
    public float health = PlayerData.startingHealth;
    public float stamina = PlayerData.maxStamina;
    public float temperature = PlayerData.startingTemperature;
    public float food = PlayerData.startingFood;
    public int hotbarSize = PlayerData.defaultHotbarSize;

    float horizontal;
    float vertical;
    float direction;

    /// <summary>
    /// Any value above zero counts as wet. Water raises it up to PlayerData.maxWetTimer, and
    /// DryPlayer lowers it once the player is out of the water.
    /// </summary>
    public float wetTimer;

    // Position sync
    [SyncVar]
    private Vector3 syncPos;
    /// <summary>
    /// Position at the last send. It starts at the zero vector, so a player spawned more than 0.5
    /// units from the origin sends on its first physics step.
    /// </summary>
    private Vector3 lastPos;
    private float lerpRate = 5;
    /// <summary>
    /// Moves of 0.5 units or less since the last send are held back; for example, 0.4 units of
    /// drift reaches the server only after it grows past 0.5.
    /// </summary>
    private float threshold = 0.5f;

    // UI elements
    private Text healthText;
    private Slider healthSlider, staminaSlider, warmthSlider, foodSlider;

    public Inventory inventory;
    public Inventory equipmentInventory;

    /// <summary>
    /// Refreshed at the start of each tick by ManageWarmth; DryPlayer and CalculateDamage then read
    /// the same list.
    /// </summary>
    private List<GameObject> nearestFires = new List<GameObject>();

    /// <summary>
    /// Remembered so hover and unhover callbacks fire once per change of target rather than every
    /// frame.
    /// </summary>
    private Interactable previousHoverObject;

    // Effects
    public ParticleSystem snowFX, windFX1, windFX2, splatBrush;

    public Item[] itemsToAdd;

    private void Awake() {
        // Cache variables
        rigidBody = GetComponent<Rigidbody>();
        name = "Player";

        // Inventory
        inventory = GetComponent<Inventory>();
        // The main inventory comes from this object, while equipmentInventory is not looked up
        // here and must already be set when Awake runs. It gets 6 slots.
        inventory.InitializeInventory(PlayerData.defaultInventorySize, "Inventory", gameObject);
        equipmentInventory.InitializeInventory(6, "Equipment", gameObject);
    }

    // Start is called before the first frame update
    void Start() {
        game = GameObject.Find("Game").GetComponent<Game>();

        if (!isLocalPlayer) {
            // Remote copies must not simulate physics, so that LerpPosition alone moves them.
            rigidBody.isKinematic = true;
            rigidBody.useGravity = false;
        } else {
            syncPos = transform.position;
            Debug.Log("Creating player");

            name = "Local Player";

            InitializeUI();
            // Registers with the game before AttachObjects, which reads game.mainCamera.
            game.SetPlayer(gameObject);
            AttachObjects();

            spawnPoint = new Vector3(0, 0, 0);
        }
    }

    void Update() {
        if (!isLocalPlayer)
            return;

        // Order matters: movement axes are read before hover handling, and hover clicks are
        // handled before the placement and inventory keys.
        ManageTracks();

        HandleMovementInputs();

        ManageMouseHover();

        HandleInputs();

        if (Input.GetKeyDown("`")) {
            inventory.AddItem(new Item(0, 1, "", false), -1);
        }
    }

    private void LateUpdate() {
        // Runs on every copy, but only the local player reads input, so remote copies keep zero
        // axes.
        MoveCharacter();
    }

    public void TickUpdate() {
        // ManageWarmth must run first because it refreshes nearestFires, which CalculateDamage
        // uses in the same tick.
        ManageWarmth();
        CalculateDamage();
        UpdateFood();

        UpdateUI();
    }

    void FixedUpdate() {
        // Sending happens only on the owner and easing only on copies without authority, so each
        // copy does just one of the two.
        TransmitPosition();
        LerpPosition();
    }

    void LerpPosition() {
        if (!hasAuthority) {
            // Moves a fraction of the gap each step; if deltaTime is 0.02, the copy covers 10% of
            // the remaining distance per step and never lands exactly on the target.
            transform.position = Vector3.Lerp(transform.position, syncPos, Time.deltaTime * lerpRate);
        }
    }

    [ClientCallback]
    void TransmitPosition() {
        if (!NetworkClient.active) {
            return;
        }

        if (hasAuthority && Vector3.Distance(transform.position, lastPos) > threshold) {
            CmdProvidePositionToServer(transform.position);
            lastPos = transform.position;
        }
    }

    [Command]
    void CmdProvidePositionToServer(Vector3 pos) {
        syncPos = pos;
    }

    public void PickUp(Item item) {
        inventory.AddItem(item);
    }

    /// <summary>
    /// Triggered from player input. Some inputs are used for ghost placement of objects.
    /// </summary>
    private void HandleInputs() {
        // The chain is else-if, so at most one action runs per frame and earlier branches win; Tab
        // and a left click in the same frame only toggle the inventory.
        if (Input.GetKeyDown("tab"))
            OpenInventory();
        else if (Input.GetKeyDown("i")) {
            // Each of the i, o and u keys cancels any active ghost instead of switching prefab, so
            // pressing o while placing a campfire only cancels.
            if (!game.objectPlacementManager.IsPlacingObject()) {
                game.objectPlacementManager.StartPlaceObject("campfire");
            } else
                game.objectPlacementManager.StopPlaceObject();
        } else if (Input.GetKeyDown("o")) {
            if (!game.objectPlacementManager.IsPlacingObject()) {
                game.objectPlacementManager.StartPlaceObject("standingTorch");
            } else
                game.objectPlacementManager.StopPlaceObject();
        } else if (Input.GetKeyDown("u")) {
            if (!game.objectPlacementManager.IsPlacingObject()) {
                game.objectPlacementManager.StartPlaceObject("smallChest");
            } else
                game.objectPlacementManager.StopPlaceObject();
        } else if (Input.GetMouseButtonDown(0)) {
            // A left click only places here; when nothing is being placed, clicks are handled in
            // ManageMouseHover.
            if (game.objectPlacementManager.IsPlacingObject())
                game.objectPlacementManager.PlaceObject();
        } else if (Input.GetMouseButtonDown(1)) {
            if (game.objectPlacementManager.IsPlacingObject()) {
                game.objectPlacementManager.StopPlaceObject();
            }
        } else if (Input.GetAxis("Mouse ScrollWheel") < 0f) {
            // Scrolling down turns the ghost by +15 degrees, and scrolling up by -15; without a
            // ghost, the wheel steps through the hotbar.
            if (game.objectPlacementManager.IsPlacingObject()) {
                game.objectPlacementManager.RotateGhost(15);
            } else
                game.hotbar.SetNextSlot();
        } else if (Input.GetAxis("Mouse ScrollWheel") > 0f) {
            if (game.objectPlacementManager.IsPlacingObject()) {
                game.objectPlacementManager.RotateGhost(-15);
            } else
                game.hotbar.SetPrevSlot();
        }
    }

    private void ManageTracks() {
        if (IsGrounded())
            splatBrush.Play();
        else
            splatBrush.Stop();
    }

    private bool IsGrounded() {
        // Counts as grounded when any collider lies within 0.75 units straight below the
        // transform's pivot.
        return Physics.Raycast(new Ray(transform.position, Vector3.down), out RaycastHit hitInfo, 0.75f);
    }

    private void OpenInventory() {
        // Any ghost is cancelled before the inventory UI toggles.
        if (game.objectPlacementManager.IsPlacingObject())
            game.objectPlacementManager.StopPlaceObject();

        game.inventoryUIManager.OpenCloseInventory(null);
    }

    private void AddItemToInventory(Item item) {
    }

    private void Equip(Item item, int slot) {
    }

    private void UpdateFood() {
        // Starting from 100, a drain of 0.008 per tick takes 12,500 ticks to reach zero.
        food -= PlayerData.foodDrainRate;
    }

    private void ManageMouseHover() {
        // Hovering and clicking on objects are skipped while a ghost is active, so the same click
        // cannot both place and interact.
        if (!game.objectPlacementManager.IsPlacingObject()) {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            // The hit flag is not checked; on a miss, hit.transform is null and the code below
            // takes the unhover branch.
            Physics.Raycast(ray, out hit, 100f, ~LayerMask.GetMask("Ignore Raycast"));

            GameObject hitObject = null;
            if (hit.transform)
                hitObject = hit.transform.gameObject;

            if (hit.transform && hitObject && hitObject.GetComponent<Interactable>() && DistToObject(hitObject) <= PlayerData.interactRange) {
                Interactable hoverObject = hitObject.GetComponent<Interactable>();

                // The new target gets OnMouseHover before the old one gets OnMouseUnHover.
                if (previousHoverObject != hoverObject) {
                    hoverObject.OnMouseHover();
                    if (previousHoverObject)
                        previousHoverObject.OnMouseUnHover();
                }

                previousHoverObject = hoverObject;
            } else {
                if (previousHoverObject != null)
                    previousHoverObject.OnMouseUnHover();

                previousHoverObject = null;
            }
            // Hover allows exactly interactRange, but clicks need strictly less; at exactly 3
            // units an object highlights yet ignores clicks.
            if (previousHoverObject && DistToObject(previousHoverObject.gameObject) < PlayerData.interactRange) {

                if (Input.GetMouseButtonDown(0)) {
                    previousHoverObject.OnLeftClick();
                } else if (Input.GetMouseButtonDown(1)) {
                    previousHoverObject.OnRightClick();
                }
            }
        }
    }

    private void HandleMovementInputs() {
        horizontal = Input.GetAxis("Horizontal");
        vertical = Input.GetAxis("Vertical");
        direction = Mathf.Atan2(vertical, horizontal) * Mathf.Rad2Deg;

        if (Input.GetKey("space") && IsGrounded())
            rigidBody.velocity = new Vector3(0, 5, 0);
    }

    private void MoveCharacter() {
        // Only x and z come from input; y is kept so gravity and jumps carry on. For example,
        // horizontal 0.5 with modifier 1 gives x = 5.
        rigidBody.velocity = new Vector3(horizontal * MOVEMENT_SPEED_CONSTANT * movementSpeedModifier, rigidBody.velocity.y, rigidBody.velocity.z);
        rigidBody.velocity = new Vector3(rigidBody.velocity.x, rigidBody.velocity.y, vertical * MOVEMENT_SPEED_CONSTANT * movementSpeedModifier);
    }

    private void AttachObjects() {
        // Camera
        cam = game.mainCamera.transform;
        cam.transform.SetParent(transform);
        // With cameraDistance 20, the camera sits at local (0, 16, -20) and looks down at the
        // player.
        cam.transform.localPosition = new Vector3(0, cameraDistance * 0.8f, -cameraDistance);
        cam.transform.LookAt(transform);

        // Skybox & mountain
        GameObject mountain = GameObject.Find("MountainSkybox");
        // Parented so the mountain backdrop stays 100 units above the player wherever they go.
        mountain.transform.SetParent(transform);
        mountain.transform.localPosition = new Vector3(0, 100, 0);

        // Fx
        snowFX = GameObject.Find("SnowFX").GetComponent<ParticleSystem>();
        snowFX.transform.SetParent(transform);
        snowFX.transform.localPosition = new Vector3(0, 10, 0);

        windFX1 = GameObject.Find("WindFX1").GetComponent<ParticleSystem>();
        windFX1.transform.SetParent(transform);
        windFX1.transform.localPosition = new Vector3(0, 6, 0);

        windFX2 = GameObject.Find("WindFX2").GetComponent<ParticleSystem>();
        windFX2.transform.SetParent(transform);
        windFX2.transform.localPosition = new Vector3(0, 6, 0);
    }

    /// <summary>
    /// Moves player to spawnpoint
    /// </summary>
    public void SpawnPlayer() {
        // set position
        Debug.Log("(Player) Spawning player at " + spawnPoint);

        transform.position = spawnPoint;
    }

    /// <summary>
    /// Sets the respawn point for the player.
    /// </summary>
    /// <param name="spawnPoint">The new spawnpoint.</param>
    public void SetSpawnPoint(Vector3 spawnPoint) {
        this.spawnPoint = spawnPoint;
    }

    /// <summary>
    /// Unparent the camera to prevent deleting on disconnect.
    /// </summary>
    public override void OnStopClient() {
        if (cam)
            cam.transform.SetParent(transform.parent);

        base.OnStopClient();
    }

    private void ManageWarmth() {
        nearestFires = GetNearestFires();

        AddWet();
        DryPlayer();

        float targetTemp = game.world.temperature;
        int count = 0;
        foreach (GameObject fire in nearestFires) {
            FireSource fireSource = fire.GetComponent<FireSource>();
            // A fire counts only when it is activated and the player is within that fire's own
            // warmthDistance.
            if (DistToObject(fire) < fireSource.warmthDistance && fireSource.IsActivated()) {
                targetTemp += fireSource.temperature;
                count++;
            }
        }
        // The pre-increment adds the world temperature as one more sample. For example, world 10
        // plus one active fire at 90 gives (10 + 90) / 2 = 50, and with no fires the target is
        // just the world temperature.
        targetTemp /= ++count;

        targetTemp = targetTemp < TemperatureController.minTemp ? TemperatureController.minTemp : targetTemp;
        targetTemp = targetTemp > TemperatureController.maxTemp ? TemperatureController.maxTemp : targetTemp;

        float deltaTemp = TemperatureController.CalculateDeltaTemp(targetTemp);
        temperature += deltaTemp;
        temperature = temperature < TemperatureController.minTemp ? TemperatureController.minTemp : temperature;
        temperature = temperature > TemperatureController.maxTemp ? TemperatureController.maxTemp : temperature;
    }

    private float CalculateDamage() {
        float deltaHealth = TemperatureController.CalculateDamage(temperature, IsWet());
        // Only positive deltas, which lower health, are scaled, and only when any fire object lies
        // within interactRange, whether or not it is lit or close enough to warm. With the default
        // factor, 2 damage becomes 1.
        deltaHealth *= deltaHealth > 0 && nearestFires.Count > 0 ? PlayerData.coldDamageReductionNearFire : 1; // Less damage near fire

        health -= deltaHealth;
        // Health stays within 0 to PlayerData.maxHealth, so a negative delta heals only up to the
        // cap.
        health = health < 0 ? 0 : health;
        health = health > PlayerData.maxHealth ? PlayerData.maxHealth : health;

        return deltaHealth;
    }

    private bool IsWet() {
        return wetTimer > 0;
    }

    private bool IsInWater() {
        // The same y threshold is used by GetDepthInWater, so whenever this is true the depth is
        // at least zero.
        return transform.position.y <= 21.45f;
    }

    private void AddWet() {
        if (!IsInWater())
            return;

        float depthInWater = GetDepthInWater();
        // At y = 21.0 the depth is 0.45, so wetTimer rises by 2 × 0.45 = 0.9 per tick; depth is
        // capped at playerHeight, giving at most 2 per tick.
        float addWetVal = PlayerData.addWetRate * depthInWater;

        wetTimer += addWetVal;
        wetTimer = wetTimer > PlayerData.maxWetTimer ? PlayerData.maxWetTimer : wetTimer;
    }

    private float GetDepthInWater() {
        float depth = 21.45f - transform.position.y;
        depth = depth < 0 ? 0 : depth;
        depth = depth > PlayerData.playerHeight ? PlayerData.playerHeight : depth;

        return depth;
    }

    private List<GameObject> GetNearestFires() {
        return game.world.RequestNearbyObjects(transform.position, PlayerData.interactRange, "Fire");
    }

    private void DryPlayer() {
        // Drying starts only after leaving the water, so a player standing in water never dries.
        if (!IsWet() || IsInWater())
            return;

        float dryVal = PlayerData.dryRate;

        bool inFireRange = false;
        foreach (GameObject fire in nearestFires) {
            if (DistToObject(fire) < fire.GetComponent<FireSource>().warmthDistance && fire.GetComponent<FireSource>().IsActivated()) {
                inFireRange = true;
                break;
            }
        }

        if (inFireRange)
            dryVal = PlayerData.dryRateFire;

        // From the full 4800, drying takes 4800 ticks at the normal rate and 960 ticks near an
        // active fire.
        wetTimer -= dryVal;
        wetTimer = wetTimer < 0 ? 0 : wetTimer;
    }

    private void InitializeUI() {
        // Each HUD object is looked up by name and must exist in the scene before the local player
        // starts.
        healthText = GameObject.Find("HealthLabel").GetComponent<Text>();
        healthSlider = GameObject.Find("HealthBar").GetComponent<Slider>();
        healthSlider.minValue = 0;
        healthSlider.maxValue = PlayerData.maxHealth;

        staminaSlider = GameObject.Find("StaminaBar").GetComponent<Slider>();
        staminaSlider.minValue = 0;
        staminaSlider.maxValue = PlayerData.maxStamina;

        warmthSlider = GameObject.Find("WarmthBar").GetComponent<Slider>();
        warmthSlider.minValue = TemperatureController.minTemp;
        warmthSlider.maxValue = TemperatureController.maxTemp;

        foodSlider = GameObject.Find("FoodBar").GetComponent<Slider>();
        foodSlider.minValue = 0;
        foodSlider.maxValue = PlayerData.maxFood;
    }

    private void UpdateUI() {
        healthText.text = Mathf.Round(health).ToString() + " HP";
        healthSlider.value = health;
        warmthSlider.value = temperature;
        foodSlider.value = food;
    }

    public void SetChunk(GameObject newChunk) {
        // The player belongs to one chunk at a time: it leaves the old chunk before joining the
        // new one.
        if (chunk != null)
            chunk.GetComponent<Chunk>().RemoveObjectFromChunk(gameObject);

        newChunk.GetComponent<Chunk>().AddObjectToChunk(gameObject);

        if (!isLocalPlayer)
            gameObject.SetActive(newChunk.activeSelf);

        chunk = newChunk;
    }

    /// <summary>
    /// Calculates distance from player to object, or -1 if no object was given.
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    private float DistToObject(GameObject obj) {
        if (!obj)
            return -1;

        return Vector3.Distance(transform.position, obj.transform.position);
    }
}
