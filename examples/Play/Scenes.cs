/*
 * Builds every scene in code when SceneManager reports it loaded. Each load gets a fresh
 * GameManager first. Build index 0 then gets the menu; any other index gets the shared level, a
 * boss chosen by index, and a HUD wired to both. Roots are created inactive through Root, private
 * serialized fields are filled from name/value pairs through EngineHost.Set, and only when all
 * wiring is done are the listed roots activated in creation order. Projectile prefabs live in
 * static fields and are reused across loads.
 */
using System.Collections.Generic;
using EvroDor.Boss;
using EvroDor.Core;
using EvroDor.Player;
using EvroDor.Reality;
using EvroDor.UI;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace EvroDor.Play
{
    /// <summary>
    /// Builds the game's scenes in code, as Unity's scene files would: objects start inactive, get
    /// their components and serialized fields, then wake in order (GameManager and player first).
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// Solid ground layer; masks built from it are 1 &lt;&lt; 8 = 256, so only this layer
        /// counts as ground or obstacle.
        /// </summary>
        public const int GroundLayer = 8;
        /// <summary>
        /// The position in this array is the build index HandleSceneLoaded switches on: 0 is the
        /// menu, 1 Boss1, 2 the dragon, and 3 or anything higher the NPC level.
        /// </summary>
        public static readonly string[] BuildList = { "MainMenu", "Level1", "Level2", "Level3" };

        /// <summary>
        /// Roots to activate at the end of the current load, in the order Root created them.
        /// </summary>
        private static readonly List<GameObject> _roots = new List<GameObject>();
        /// <summary>
        /// Null until Prefab first builds it; then kept for the rest of the run.
        /// </summary>
        private static GameObject _bossProjectilePrefab;
        private static GameObject _npcProjectilePrefab;

        /// <summary>
        /// The sceneLoaded subscription is added once per call, so calling this twice would build
        /// every scene twice.
        /// </summary>
        public static void Install()
        {
            EngineHost.SetBuildList(BuildList);
            SceneManager.sceneLoaded += HandleSceneLoaded;
        }

        private static void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // The list still holds the previous load's roots, which must not be activated again.
            _roots.Clear();
            // GameManager is the first root in the list, so it wakes before anything in the scene
            // that reads GameManager.Instance.
            Root("GameManager").AddComponent<GameManager>();
            if (scene.buildIndex == 0)
            {
                BuildMainMenu();
            }
            else
            {
                var player = BuildLevelCommon();
                // Index 1 gives Boss1, 2 gives the dragon, and every other non-zero index gives
                // the NPC level.
                var boss = scene.buildIndex == 1 ? BuildBoss1(player) : scene.buildIndex == 2 ? BuildDragon(player) : BuildNpcLevel(player);
                // Built last, because its bars and hubs need the player's and boss's components to
                // exist already.
                BuildHud(player, boss);
            }
            // Activation runs in creation order, so components wake only after every field has
            // been set.
            foreach (var root in _roots)
            {
                root.SetActive(true);
            }
        }

        /// <summary>A root left out of the wake list stays inactive until the game shows it.</summary>
        private static GameObject Root(string name, float x = 0f, float y = 0f, bool wake = true)
        {
            var go = new GameObject(name);
            // Children added later inherit this inactivity, so their components also wait for the
            // final activation.
            go.SetActive(false);
            go.transform.position = new Vector3(x, y, 0f);
            if (wake)
            {
                _roots.Add(go);
            }
            return go;
        }

        /// <summary>
        /// Children never join the wake list; they wake with their root. The position is local, so
        /// (0, -0.5) means half a unit below the parent.
        /// </summary>
        private static GameObject Child(GameObject parent, string name, float x = 0f, float y = 0f)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = new Vector3(x, y, 0f);
            return go;
        }

        /// <summary>
        /// Fields alternate name and value; for example Add&lt;X&gt;(go, "_a", 1, "_b", 2) sets _a
        /// to 1, then _b to 2. An odd count throws IndexOutOfRangeException, and a non-string name
        /// throws InvalidCastException.
        /// </summary>
        private static T Add<T>(GameObject go, params object[] fields) where T : Component
        {
            var component = go.AddComponent<T>();
            for (var i = 0; i < fields.Length; i += 2)
            {
                EngineHost.Set(component, (string)fields[i], fields[i + 1]);
            }
            return component;
        }

        private static BoxCollider2D Box(GameObject go, float width, float height, bool trigger = false)
        {
            var box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(width, height);
            box.isTrigger = trigger;
            return box;
        }

        /// <summary>
        /// Under the Animator stub's rule, a finished state that is not looping falls back to the
        /// entry state. The entry state is marked looping itself, so it never ends.
        /// </summary>
        private static Animator AnimatorWithEntry(GameObject go, string entryState)
        {
            var animator = go.AddComponent<Animator>();
            EngineHost.SetEntryState(animator, entryState);
            EngineHost.SetLooping(animator, entryState);
            return animator;
        }

        private static SpriteRenderer Sprite(GameObject go)
        {
            var renderer = go.AddComponent<SpriteRenderer>();
            renderer.sprite = EngineHost.BlankSprite(go.name);
            return renderer;
        }

        /// <summary>
        /// Every feedback sits on its own child named for its slot, so each MMFeedbacks is a
        /// separate component.
        /// </summary>
        private static MMFeedbacks Feedback(GameObject parent, string name)
        {
            return Child(parent, name).AddComponent<MMFeedbacks>();
        }

        private static void BuildMainMenu()
        {
            var menu = Root("MainMenu");
            // Both screens are children of the menu root, so they wake with it.
            Add<MainMenuController>(menu, "_mainScreen", Child(menu, "MainScreen"), "_mapScreen", Child(menu, "MapScreen"));
        }

        /// <summary>Ground, walls, the player, a dual-reality platform and the world roots.</summary>
        private static GameObject BuildLevelCommon()
        {
            // The tuples are name, centre x, centre y, width and height. The ground's top is at y
            // = -0.5 + 0.5 = 0. The walls stand at x = ±10 and reach from y = -0.5 to 39.5.
            foreach (var (name, x, y, w, h) in new[] { ("Ground", 0f, -0.5f, 20f, 1f), ("WallLeft", -10f, 19.5f, 1f, 40f), ("WallRight", 10f, 19.5f, 1f, 40f) })
            {
                var solid = Root(name, x, y);
                solid.tag = "Ground";
                solid.layer = GroundLayer;
                Box(solid, w, h);
            }

            // A 1×1 box centred at y 0.5 rests its bottom on the ground's top at y 0. The
            // GroundCheck child at local -0.5 sits exactly on that surface.
            var player = Root("Player", -6f, 0.5f);
            player.tag = "Player";
            var rb = player.AddComponent<Rigidbody2D>();
            Box(player, 1f, 1f);
            var animator = AnimatorWithEntry(player, "idle");
            // A 0.5-second attack state, the same length as PlayerAttackInput's default cooldown.
            EngineHost.SetStateLength(animator, "attack", 0.5f);
            var controller = Add<PlayerController2D>(player, "_rb", rb, "_groundCheck", Child(player, "GroundCheck", 0f, -0.5f).transform, "_groundMask", 1 << GroundLayer);
            Add<PlayerAnimator>(player, "_animator", animator, "_controller", controller);
            player.AddComponent<PlayerHealth>();
            Add<PlayerAttackInput>(player, "_animator", animator);
            var hitbox = Child(player, "AttackHitbox", 0.9f, 0f);
            // The attack hitbox is a trigger 0.9 to the right of the player's centre and starts
            // disabled.
            Box(hitbox, 1.2f, 1f, true).enabled = false;
            Add<PlayerAttackHitbox>(hitbox, "_animator", animator);
            Sprite(Child(player, "Visual"));

            // The platform's two colliders are both 3 wide, centred at world x -4 and -2 and y
            // 2.5, both on the ground layer. The real list goes to one field and the fantasy list
            // to the other.
            var platform = Root("Platform", -3f, 2.5f);
            var realCollider = Child(platform, "RealCollider", -1f, 0f);
            var fantasyCollider = Child(platform, "FantasyCollider", 1f, 0f);
            realCollider.layer = fantasyCollider.layer = GroundLayer;
            Add<DualRealityObject>(platform, "_realVisuals", Child(platform, "RealVisual"), "_fantasyVisuals", Child(platform, "FantasyVisual"));
            Add<DualRealityColliderToggle>(platform, "_realColliders", new Collider2D[] { Box(realCollider, 3f, 0.5f) }, "_fantasyColliders", new Collider2D[] { Box(fantasyCollider, 3f, 0.5f) });

            // The world roots wake before the controller, which then hides one of them.
            var realWorld = Root("RealWorld");
            var fantasyWorld = Root("FantasyWorld");
            var visuals = Root("RealityVisuals");
            // The first AudioSource added becomes the real-world volume and the second the fantasy
            // one; both sit on the same object.
            Add<RealityVisualController>(visuals,
                "_realWorldRoot", realWorld, "_fantasyWorldRoot", fantasyWorld,
                "_realWorldVolume", visuals.AddComponent<AudioSource>(), "_fantasyWorldVolume", visuals.AddComponent<AudioSource>(),
                "_onEnterRealFeedbacks", Feedback(visuals, "OnEnterReal"), "_onEnterFantasyFeedbacks", Feedback(visuals, "OnEnterFantasy"));
            // The mask toggle's feedback lives under RealityVisuals, not under the player.
            Add<MaskToggleInput>(player, "_onToggleFeedbacks", Feedback(visuals, "OnToggle"));
            return player;
        }

        /// <summary>Prefabs are built once and kept across loads, as assets are.</summary>
        private static T Prefab<T>(ref GameObject cached, string name, float size, bool withBody) where T : Component
        {
            // Because the cache is a static field passed by ref, only the first call in a run
            // builds the object. Later calls return its T even if they pass another name, size or
            // body flag.
            if (cached == null)
            {
                cached = new GameObject(name);
                EngineHost.MarkPrefab(cached);
                Box(cached, size, size, true);
                if (withBody)
                {
                    cached.AddComponent<Rigidbody2D>();
                }
                cached.AddComponent<T>();
            }
            return cached.GetComponent<T>();
        }

        private static GameObject BuildBoss1(GameObject player)
        {
            var boss = Root("Boss1", 3f, 2f);
            boss.tag = "Boss";
            var health = boss.AddComponent<BossHealth>();
            Box(boss, 3f, 4f, true);
            // Watches the player's own Animator, the one AnimatorWithEntry added in
            // BuildLevelCommon.
            Add<BossAttackReceiver>(boss, "_playerAnimator", player.GetComponent<Animator>(), "_bossHealth", health);
            var animator = AnimatorWithEntry(boss, "Goliath Idle");
            // Atk2Loop is also marked looping, so passing its length does not send the boss back
            // to idle.
            EngineHost.SetLooping(animator, "Atk2Loop");

            var hitboxes = new BossDamageTrigger[2];
            for (var i = 0; i < hitboxes.Length; i++)
            {
                // With the boss at x 3, the hitboxes are centred at world x 0 and -3, each 3 wide.
                // They cover -1.5..1.5 and -4.5..-1.5 at world y 1.
                var hitbox = Child(boss, "Attack1Hitbox" + i, -3f - 3f * i, -1f);
                Box(hitbox, 3f, 2f, true);
                hitboxes[i] = hitbox.AddComponent<BossDamageTrigger>();
            }

            // The spawner gets the prefab's BossProjectile component, not its GameObject.
            var spawner = Add<BossProjectileSpawner>(Child(boss, "ProjectileSpawner"), "_projectilePrefab", Prefab<BossProjectile>(ref _bossProjectilePrefab, "BossProjectile", 0.5f, false));
            var slide = Child(boss, "SlideHand");
            // Its own inactive flag keeps the hand hidden when the boss root wakes.
            slide.SetActive(false);
            Box(slide, 1.5f, 1.5f, true);
            // Relative to the boss at (3, 2), the hand runs from world x -10 to 10 at y 0.5. That
            // is wall to wall, at the height of the player's centre.
            var slideAttack = Add<BossSlideAttack>(slide, "_hand", slide.transform, "_startLocalPosition", new Vector3(-13f, -1.5f, 0f), "_endLocalPosition", new Vector3(7f, -1.5f, 0f));
            // The finger starts inactive at world (-1, -1), below the ground's top.
            var finger = Child(boss, "MiddleFinger", -4f, -3f);
            finger.SetActive(false);
            Sprite(finger);

            Add<Boss1Controller>(boss, "_animator", animator, "_bossHealth", health, "_attack1Hitboxes", hitboxes,
                "_attack2Spawner", spawner, "_attack3Slide", slideAttack, "_bossVisualRoot", Child(boss, "Visual"), "_middleFinger", finger);
            // Each level gets its own LevelFlow root, holding the component that watches the
            // boss's health.
            Add<BossDefeatSceneLoader>(Root("LevelFlow"), "_bossHealth", health);
            return boss;
        }

        private static GameObject SideDragon(string name, float x)
        {
            // Left out of the wake list, so the side dragon stays inactive until its controller
            // shows it. It sits at x ±14, outside the walls.
            var side = Root(name, x, 1f, false);
            Sprite(side);
            Child(side, "Fire").AddComponent<ParticleSystem>();
            return side;
        }

        private static GameObject BuildDragon(GameObject player)
        {
            var dragon = Root("Dragon", 5f, 3f);
            dragon.tag = "Boss";
            var health = dragon.AddComponent<BossHealth>();
            Box(dragon, 4f, 6f, true);
            var mainView = Child(dragon, "MainView");
            var bite = Child(dragon, "BiteHitbox", -4f, -2.5f);
            Box(bite, 3f, 1f, true);
            var sides = new[] { SideDragon("SideDragonLeft", -14f), SideDragon("SideDragonRight", 14f) };
            var fire = new BossDamageTrigger[2];
            for (var i = 0; i < sides.Length; i++)
            {
                // The left dragon's fire is centred at -14 + 6 = -8 and the right one's at 14 - 6
                // = 8. Each is 10 wide, so they cover -13..-3 and 3..13.
                var hitbox = Child(sides[i], "FireHitbox", i == 0 ? 6f : -6f, 0f);
                Box(hitbox, 10f, 2f, true);
                fire[i] = hitbox.AddComponent<BossDamageTrigger>();
            }
            // The lava is also left inactive, at ground level.
            var lava = Root("Lava", 0f, -0.5f, false);
            Sprite(lava);

            // The bite hitbox at local (-4, -2.5) lands at world (1, 0.5), at the player's height.
            // The main view gets a single sprite.
            Add<DragonBossController>(dragon, "_mainViewSprites", new[] { Sprite(mainView) }, "_mainViewRoot", mainView,
                "_mainViewSwayTarget", mainView.transform, "_animator", AnimatorWithEntry(dragon, "Dragon Idle"),
                "_biteHitboxes", new[] { bite.AddComponent<BossDamageTrigger>() }, "_sideViewLeft", sides[0], "_sideViewRight", sides[1],
                "_sideAttackAudioSource", dragon.AddComponent<AudioSource>(), "_sideAttackBreakSound", EngineHost.BlankClip("Break"),
                "_sideAttackFlameSound", EngineHost.BlankClip("Flame"), "_bossHealth", health,
                "_playerHealth", player.GetComponent<PlayerHealth>(), "_fireHitboxes", fire, "_lavaObject", lava);
            Add<BossDefeatSceneLoader>(Root("LevelFlow"), "_bossHealth", health);
            return dragon;
        }

        private static GameObject BuildNpcLevel(GameObject player)
        {
            // A 1×1 box at y 0.5 rests on the ground, like the player.
            var npc = Root("NPC", 7f, 0.5f);
            npc.tag = "Boss";
            var rb = npc.AddComponent<Rigidbody2D>();
            Box(npc, 1f, 1f);
            var health = npc.AddComponent<BossHealth>();
            var animator = AnimatorWithEntry(npc, "idle");
            var melee = Child(npc, "MeleeHitbox");
            Box(melee, 1.6f, 1.2f, true).enabled = false;
            Add<NPCMeleeHitbox>(melee, "_animator", animator);
            // With _startOnEnable false, neither the NPC nor the side dragons act on waking. Both
            // are handed to the proximity trigger below as the objects that start the fight.
            Add<NPCPlayerBoss>(npc, "_rb", rb, "_groundCheck", Child(npc, "GroundCheck", 0f, -0.45f).transform, "_groundMask", 1 << GroundLayer,
                "_chaseTarget", player.transform, "_jumpIntervalMin", 2f, "_jumpIntervalMax", 4f, "_obstacleMask", 1 << GroundLayer,
                "_animator", animator, "_startOnEnable", false,
                "_projectilePrefab", Prefab<NPCProjectile>(ref _npcProjectilePrefab, "NPCProjectile", 0.4f, true), "_firePoint", Child(npc, "FirePoint").transform);

            var sideDragons = Root("SideDragons");
            Add<DragonSideOnlyController>(sideDragons, "_sideViewLeft", SideDragon("CaveDragonLeft", -14f),
                "_sideViewRight", SideDragon("CaveDragonRight", 14f), "_startOnEnable", false);

            // The 1×4 trigger spans x -2.5..-1.5 and y -1..3, so the player, who starts at x -6,
            // must walk right to reach it.
            var proximity = Root("ProximityTrigger", -2f, 1f);
            Box(proximity, 1f, 4f, true);
            var swipe = Sprite(Child(proximity, "Swipe"));
            swipe.enabled = false;
            Add<ProximityActivationTrigger>(proximity, "_swipeSpriteRenderer", swipe, "_swipeSprite", EngineHost.BlankSprite("Swipe"),
                "_objectsToStartFight", new[] { npc, sideDragons });
            // Defeating the NPC loads build index 0, the main menu.
            Add<NPCDefeatLoadScene>(Root("LevelFlow"), "_bossHealth", health, "_sceneBuildIndex", 0);
            return npc;
        }

        /// <summary>The HUD and the feedback hub; built last so every reference exists.</summary>
        private static void BuildHud(GameObject player, GameObject boss)
        {
            var playerHealth = player.GetComponent<PlayerHealth>();
            // The camera root only supplies a listener position to both feedback components.
            var listener = Root("Main Camera", 0f, 3f).transform;
            var feel = Root("Feel");
            var hub = feel.AddComponent<BossFeelHub>();
            // Each slot name doubles as the child's name, so every slot gets its own MMFeedbacks.
            foreach (var slot in new[] { "_onAttack1", "_onAttack2", "_onAttack3Swipe", "_onPillarTriggered", "_onBossHide", "_onBossShow", "_onFingerRise", "_onFingerHide", "_onPlayerHit" })
            {
                EngineHost.Set(hub, slot, Feedback(feel, slot));
            }
            EngineHost.Set(hub, "_listenerPosition", listener);
            // BossHitFeedbacks keeps an _onPlayerHit of its own, separate from the hub's slot of
            // the same name.
            Add<BossHitFeedbacks>(feel, "_onPlayerHit", Feedback(feel, "HitFeedbacks"), "_listenerPosition", listener);

            var hud = Root("HUD");
            Add<RealityHUD>(hud, "_realityIcon", Child(hud, "RealityIcon").AddComponent<Image>(),
                "_realSprite", EngineHost.BlankSprite("Real"), "_fantasySprite", EngineHost.BlankSprite("Fantasy"),
                "_fatigueSlider", Child(hud, "FatigueSlider").AddComponent<Slider>(), "_progressText", Child(hud, "ProgressText").AddComponent<Text>());
            var playerBar = Child(hud, "PlayerHealthBar");
            Add<PlayerHealthHUD>(playerBar, "_playerHealth", playerHealth, "_healthSlider", playerBar.AddComponent<Slider>());
            var playerMMBar = Child(hud, "PlayerHealthMMBar");
            Add<PlayerHealthMMProgressBar>(playerMMBar, "_playerHealth", playerHealth, "_progressBar", playerMMBar.AddComponent<MMProgressBar>());
            var cooldown = Child(hud, "AttackCooldown");
            var cooldownImage = cooldown.AddComponent<Image>();
            // Filled is the Image type whose fillAmount shows a partial fill, which the cooldown
            // display needs.
            cooldownImage.type = Image.Type.Filled;
            Add<AttackCooldownUI>(cooldown, "_attackInput", player.GetComponent<PlayerAttackInput>(), "_image", cooldownImage);
            var bossBar = Child(hud, "BossHealthBar");
            // Every boss builder adds a BossHealth to the object it returns, so this lookup finds
            // one in each level.
            Add<BossHealthHUD>(bossBar, "_bossHealth", boss.GetComponent<BossHealth>(), "_healthSlider", bossBar.AddComponent<Slider>());
            var gameOver = Child(hud, "GameOver");
            gameOver.AddComponent<CanvasGroup>();
            Add<GameOverOverlay>(gameOver, "_playerHealth", playerHealth);
        }
    }
}
