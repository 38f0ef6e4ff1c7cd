// Stand-in of the game's content: the sample world's prefabs (items, pieces, plants, creatures, the player),
// its status effects and recipes, all kept inactive under a hidden root as the game's prefabs are; plus the
// ground, the biome areas and the item another mod adds after ObjectDB woke.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    internal static class SampleWorld
    {
        private static GameObject _root;
        private static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();
        private static readonly Dictionary<string, Sprite> Icons = new Dictionary<string, Sprite>();

        /// <summary>The status effects made by the last BuildPrefabs (FillObjectDB puts them in ObjectDB).</summary>
        public static readonly List<StatusEffect> StatusEffects = new List<StatusEffect>();
        /// <summary>The recipes made by the last BuildPrefabs.</summary>
        public static readonly List<Recipe> Recipes = new List<Recipe>();

        /// <summary>Name of the item AddModItem registers.</summary>
        public const string ModItemName = "ThunderAxe_ModItem";

        /// <summary>
        /// Builds every prefab of the sample world under an inactive root and returns them (the ZNetScene list);
        /// also lays the ground (a terrain box whose top is y = 0) and the biome areas: Meadows everywhere but a
        /// Black Forest within 40 m of (100, 0, 0).
        /// </summary>
        public static List<GameObject> BuildPrefabs()
        {
            Prefabs.Clear();
            Icons.Clear();
            StatusEffects.Clear();
            Recipes.Clear();
            _root = new GameObject("_SamplePrefabs");
            _root.SetActive(false);
            Object.DontDestroyOnLoad(_root);

            Heightmap.ClearBiomeAreas();
            Heightmap.m_defaultBiome = Heightmap.Biome.Meadows;
            Heightmap.AddBiomeArea(new Vector3(100f, 0f, 0f), 40f, Heightmap.Biome.BlackForest);
            GameObject ground = new GameObject("Terrain", typeof(BoxCollider));
            ground.layer = LayerMask.NameToLayer("terrain");
            ground.transform.position = new Vector3(0f, -0.5f, 0f);
            ground.GetComponent<BoxCollider>().size = new Vector3(2000f, 1f, 2000f);

            // Materials
            GameObject wood = Item("Wood", "$item_wood", ItemDrop.ItemData.ItemType.Material, 50);
            GameObject stone = Item("Stone", "$item_stone", ItemDrop.ItemData.ItemType.Material, 50);
            Item("Resin", "$item_resin", ItemDrop.ItemData.ItemType.Material, 50);
            GameObject seeds = Item("CarrotSeeds", "$item_carrotseeds", ItemDrop.ItemData.ItemType.Material, 100);

            // Food
            Item("CookedMeat", "$item_cookedmeat", ItemDrop.ItemData.ItemType.Consumable, 20).GetComponent<ItemDrop>().m_itemData.m_shared.m_food = 30f;
            GameObject raspberry = Item("Raspberry", "$item_raspberries", ItemDrop.ItemData.ItemType.Consumable, 50);
            raspberry.GetComponent<ItemDrop>().m_itemData.m_shared.m_food = 7f;
            GameObject carrot = Item("Carrot", "$item_carrot", ItemDrop.ItemData.ItemType.Consumable, 50);
            carrot.GetComponent<ItemDrop>().m_itemData.m_shared.m_food = 15f;

            // Trophies
            GameObject trophyBoar = Item("TrophyBoar", "$item_trophy_boar", ItemDrop.ItemData.ItemType.Trophy, 20);
            GameObject trophyNeck = Item("TrophyNeck", "$item_trophy_neck", ItemDrop.ItemData.ItemType.Trophy, 20);
            GameObject trophyBonemass = Item("TrophyBonemass", "$item_trophy_bonemass", ItemDrop.ItemData.ItemType.Trophy, 20);
            GameObject rawMeat = Item("RawMeat", "$item_boar_meat", ItemDrop.ItemData.ItemType.Material, 20);

            // Weapons and armour
            GameObject sword = Item("SwordIron", "$item_sword_iron", ItemDrop.ItemData.ItemType.OneHandedWeapon, 1, 4);
            sword.GetComponent<ItemDrop>().m_itemData.m_shared.m_useDurability = true;
            BuildDemolisher();
            Armour("HelmetBronze", "$item_helmet_bronze", ItemDrop.ItemData.ItemType.Helmet);
            GameObject chest = Armour("ArmorBronzeChest", "$item_chest_bronze", ItemDrop.ItemData.ItemType.Chest);
            chest.GetComponent<ItemDrop>().m_itemData.m_shared.m_variants = 3;
            Armour("ArmorBronzeLegs", "$item_legs_bronze", ItemDrop.ItemData.ItemType.Legs);
            Item("CapeDeerHide", "$item_cape_deerhide", ItemDrop.ItemData.ItemType.Shoulder, 1, 4);

            // Building: the workbench, a few pieces, a ward, and the hammer's piece table
            GameObject workbench = BuildPiece("piece_workbench", "$piece_workbench", Piece.PieceCategory.Crafting, new Vector3(2f, 1f, 1f), Req(wood, 10));
            CraftingStation station = workbench.AddComponent<CraftingStation>();
            station.m_name = "$piece_workbench";
            station.m_icon = Icon("piece_workbench");
            GameObject floor = BuildPiece("wood_floor", "$piece_woodfloor", Piece.PieceCategory.BuildingWorkbench, new Vector3(2f, 0.2f, 2f), Req(wood, 2));
            GameObject wall = BuildPiece("wood_wall", "$piece_woodwall", Piece.PieceCategory.BuildingWorkbench, new Vector3(2f, 2f, 0.2f), Req(wood, 2));
            GameObject stoneWall = BuildPiece("stone_wall_2x1", "$piece_stonewall2x1", Piece.PieceCategory.BuildingStonecutter, new Vector3(2f, 1f, 0.5f), Req(stone, 6));
            stoneWall.GetComponent<Piece>().m_groundOnly = true;
            GameObject stool = BuildPiece("piece_stool", "$piece_stool", Piece.PieceCategory.Furniture, new Vector3(0.5f, 0.5f, 0.5f), Req(wood, 2));
            // The ward costs 5 Stone and 5 Wood here, while the game's ward needs no stone and
            // takes a surtling core among its materials.
            GameObject ward = BuildPiece("guard_stone", "$piece_guardstone", Piece.PieceCategory.Misc, new Vector3(0.6f, 1.6f, 0.6f), Req(stone, 5), Req(wood, 5));
            ward.AddComponent<PrivateArea>().m_name = "$piece_guardstone";
            // All five pieces here, the stone wall among them, need the workbench, while in the
            // game stone pieces need a stonecutter.
            foreach (GameObject needsBench in new[] { floor, wall, stoneWall, stool, ward })
            {
                needsBench.GetComponent<Piece>().m_craftingStation = station;
            }
            GameObject tableObject = new GameObject("_HammerPieceTable");
            tableObject.transform.SetParent(_root.transform, false);
            PieceTable table = tableObject.AddComponent<PieceTable>();
            table.m_pieces = new List<GameObject> { workbench, floor, wall, stoneWall, stool, ward };
            table.m_categories = new List<Piece.PieceCategory>
            {
                Piece.PieceCategory.Misc, Piece.PieceCategory.Crafting, Piece.PieceCategory.BuildingWorkbench,
                Piece.PieceCategory.BuildingStonecutter, Piece.PieceCategory.Furniture,
            };
            table.m_categoryLabels = new List<string> { "$hud_misc", "$hud_crafting", "$hud_building", "$hud_stonecutter", "$hud_furniture" };
            table.m_canRemovePieces = true;
            GameObject hammer = Item("Hammer", "$item_hammer", ItemDrop.ItemData.ItemType.Tool, 1, 3);
            hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = table;
            hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_useDurability = true;

            // DLC content: a piece of a DLC that the host's DLCMan lists as installed, an item of one it doesn't
            BuildPiece("piece_dlc_banner", "$piece_dlc_banner", Piece.PieceCategory.Furniture, new Vector3(1f, 2f, 0.2f)).GetComponent<Piece>().m_dlc = "DecorPack";
            Item("HelmetDlc", "$item_helmet_dlc", ItemDrop.ItemData.ItemType.Helmet, 1).GetComponent<ItemDrop>().m_itemData.m_shared.m_dlc = "ArmourPack";

            // Nature: the carrot sapling grows into the carrot plant; the raspberry bush
            GameObject carrotPlant = BuildPickable("Pickable_Carrot", carrot, 1, 0f);
            GameObject sapling = Prefab("sapling_carrot", "piece_nonsolid");
            Box(sapling, new Vector3(0.3f, 0.4f, 0.3f));
            Model(sapling, "sapling", new Vector3(0.3f, 0.4f, 0.3f), "plant");
            Piece saplingPiece = sapling.AddComponent<Piece>();
            saplingPiece.m_name = "$piece_sapling_carrot";
            saplingPiece.m_icon = Icon("sapling_carrot");
            saplingPiece.m_resources = new[] { Req(seeds, 1) };
            saplingPiece.m_cultivatedGroundOnly = true;
            saplingPiece.m_onlyInBiome = Heightmap.Biome.Meadows | Heightmap.Biome.Plains;
            Plant plant = sapling.AddComponent<Plant>();
            plant.m_name = "$piece_sapling_carrot";
            plant.m_growTime = 30f;
            plant.m_grownPrefabs = new[] { carrotPlant };
            plant.m_biome = Heightmap.Biome.Meadows | Heightmap.Biome.Plains;
            BuildPickable("Pickable_RaspberryBush", raspberry, 3, 5f);
            // A material's world plant: the stone lying on the ground gives Stone.
            BuildPickable("Pickable_Stone", stone, 1, 5f);

            // Creatures, their ragdolls and the boss
            Creature("Boar", "$enemy_boar", 10f, true, BuildRagdoll("boar_ragdoll"), Drop(trophyBoar, 0.5f), Drop(rawMeat, 1f));
            Creature("Neck", "$enemy_neck", 5f, false, BuildRagdoll("neck_ragdoll"), Drop(trophyNeck, 0.5f));
            GameObject bonemass = Creature("Bonemass", "$enemy_bonemass", 5000f, false, BuildRagdoll("bonemass_ragdoll"), Drop(trophyBonemass, 1f));
            Character boss = bonemass.GetComponent<Character>();
            boss.m_boss = true;
            bonemass.GetComponentInChildren<LevelEffects>(true).m_levelSetups.Clear(); // as the game's bosses: no level setups
            boss.m_defeatSetGlobalKey = "defeated_bonemass";

            // The player
            GameObject player = Prefab("Player", "character");
            Box(player, new Vector3(0.6f, 1.8f, 0.6f));
            Model(player, "body", new Vector3(0.6f, 1.8f, 0.6f), "player");
            Player playerComponent = player.AddComponent<Player>();
            playerComponent.m_name = "Human";
            playerComponent.m_health = 25f;
            playerComponent.m_ragdollPrefab = BuildRagdoll("Player_ragdoll");
            player.AddComponent<ZSyncTransform>();

            // Status effects: the usual ones and two boss powers
            Effect("Rested", "$se_rested_name", 480f);
            Effect("Burning", "$se_burning_name", 5f);
            Effect("Poison", "$se_poison_name", 10f);
            Effect("Frost", "$se_frost_name", 5f);
            Effect("Lightning", "$se_lightning_name", 3f);
            Effect("Wet", "$se_wet_name", 120f);
            Effect("Smoked", "$se_smoked_name", 10f);
            Effect("Tared", "$se_tared_name", 30f);
            Effect("Spirit", "$se_spirit_name", 5f);
            Effect("GP_Eikthyr", "$se_eikthyr_name", 300f);
            Effect("GP_Bonemass", "$se_bonemass_name", 300f);

            // Recipes, crafted at the workbench
            AddRecipe("Hammer", station, Req(wood, 3), Req(stone, 2));
            // The iron sword is crafted from Wood and Stone at the workbench here, while in the
            // game it needs iron and a forge.
            AddRecipe("SwordIron", station, Req(wood, 2), Req(stone, 10));
            // The bronze chest is crafted from Stone at the workbench here, while in the game it
            // is made of bronze at a forge.
            AddRecipe("ArmorBronzeChest", station, Req(stone, 5));
            AddRecipe("CookedMeat", null, Req(rawMeat, 1));

            return new List<GameObject>(Prefabs.Values);
        }

        /// <summary>Puts the sample items, recipes and status effects into the database (before its Awake).</summary>
        public static void FillObjectDB(ObjectDB db, List<GameObject> prefabs)
        {
            foreach (GameObject prefab in prefabs)
            {
                if (prefab.GetComponent<ItemDrop>() != null)
                {
                    db.m_items.Add(prefab);
                }
            }
            db.m_recipes.AddRange(Recipes);
            db.m_StatusEffects.AddRange(StatusEffects);
        }

        /// <summary>Adds one item after ObjectDB (and ZNetScene) woke, as another mod would.</summary>
        public static GameObject AddModItem(ObjectDB db, ZNetScene scene)
        {
            GameObject item = Item(ModItemName, "Thunder axe", ItemDrop.ItemData.ItemType.TwoHandedWeapon, 1, 3);
            item.GetComponent<ItemDrop>().m_itemData.m_shared.m_description = "An axe added by another mod.";
            db.m_items.Add(item);
            db.UpdateRegisters();
            if (scene != null)
            {
                scene.m_prefabs.Add(item);
                var named = (Dictionary<int, GameObject>)typeof(ZNetScene)
                    .GetField("m_namedPrefabs", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(scene);
                named[item.name.GetStableHashCode()] = item;
            }
            return item;
        }

        /// <summary>A live no-build location (e.g. a dungeon entrance) at pos.</summary>
        public static GameObject AddNoBuildLocation(Vector3 pos, float radius)
        {
            GameObject go = new GameObject("Location_NoBuild");
            go.transform.position = pos;
            Location location = go.AddComponent<Location>();
            location.m_noBuild = true;
            location.m_exteriorRadius = radius;
            return go;
        }

        /// <summary>A live, active ward at pos built by the player of that id (another player's when it is not the local one's).</summary>
        public static GameObject PlaceWard(Vector3 pos, long builderID)
        {
            GameObject go = Object.Instantiate(Prefabs["guard_stone"], pos, Quaternion.identity);
            go.GetComponent<Piece>().SetCreator(builderID);
            go.GetComponent<PrivateArea>().SetEnabled(true);
            return go;
        }

        /// <summary>The prefab of that name from the last BuildPrefabs.</summary>
        public static GameObject Get(string name) => Prefabs.TryGetValue(name, out GameObject go) ? go : null;

        // ---------------------------------------------------------------- builders

        private static GameObject Prefab(string name, string layer)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(_root.transform, false);
            go.layer = LayerMask.NameToLayer(layer);
            go.AddComponent<ZNetView>();
            Prefabs[name] = go;
            return go;
        }

        private static BoxCollider Box(GameObject go, Vector3 size)
        {
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.size = size;
            box.center = new Vector3(0f, size.y / 2f, 0f);
            return box;
        }

        private static GameObject Model(GameObject parent, string name, Vector3 size, string material)
        {
            GameObject model = new GameObject(name);
            model.transform.SetParent(parent.transform, false);
            model.layer = parent.layer;
            Mesh mesh = new Mesh { name = name + "_mesh", bounds = new Bounds(new Vector3(0f, size.y / 2f, 0f), size) };
            model.AddComponent<MeshFilter>().sharedMesh = mesh;
            model.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Custom/Lit")) { name = material } };
            return model;
        }

        /// <summary>A creature's body material: the game's creature shader has hue, saturation and value shifts (0 by default).</summary>
        private static void CreatureShader(GameObject model)
        {
            Material material = model.GetComponent<MeshRenderer>().sharedMaterial;
            material.SetFloat("_Hue", 0f);
            material.SetFloat("_Saturation", 0f);
            material.SetFloat("_Value", 0f);
        }

        /// <summary>A blank 4x4 icon.</summary>
        private static Sprite Icon(string name)
        {
            if (Icons.TryGetValue(name, out Sprite known))
            {
                return known;
            }
            Texture2D texture = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = name + "_icon" };
            Color[] pixels = new Color[16];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = new Color(0.8f, 0.8f, 0.8f, 1f);
            }
            texture.SetPixels(pixels);
            texture.Apply(false, false);
            Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f), 100f);
            sprite.name = name;
            Icons[name] = sprite;
            return sprite;
        }

        private static GameObject Item(string name, string displayName, ItemDrop.ItemData.ItemType type, int stack, int maxQuality = 1)
        {
            GameObject go = Prefab(name, "item");
            go.AddComponent<Rigidbody>();
            go.AddComponent<ZSyncTransform>();
            go.AddComponent<Floating>();
            Box(go, new Vector3(0.4f, 0.4f, 0.4f));
            GameObject attach = new GameObject("attach");
            attach.transform.SetParent(go.transform, false);
            attach.layer = go.layer;
            Model(attach, "model", new Vector3(0.4f, 0.4f, 0.4f), name.ToLowerInvariant());
            ItemDrop drop = go.AddComponent<ItemDrop>();
            ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
            shared.m_name = displayName;
            shared.m_description = displayName + "_description";
            shared.m_itemType = type;
            shared.m_maxStackSize = stack;
            shared.m_maxQuality = maxQuality;
            shared.m_icons = new[] { Icon(name) };
            return go;
        }

        private static GameObject Armour(string name, string displayName, ItemDrop.ItemData.ItemType type)
        {
            GameObject go = Item(name, displayName, type, 1, 4);
            ItemDrop.ItemData.SharedData shared = go.GetComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_setName = "bronze";
            shared.m_setSize = 3;
            shared.m_useDurability = true;
            return go;
        }

        /// <summary>The two-handed sledge whose effect parts (particles, light, trail) the creative hammer copies.</summary>
        private static void BuildDemolisher()
        {
            GameObject go = Item("SledgeDemolisher", "$item_sledge_demolisher", ItemDrop.ItemData.ItemType.TwoHandedWeapon, 1, 4);
            Transform attach = go.transform.Find("attach");
            MeshRenderer head = attach.Find("model").GetComponent<MeshRenderer>();
            GameObject sparks = new GameObject("fx_sparks");
            sparks.transform.SetParent(attach, false);
            sparks.transform.localPosition = new Vector3(0f, 0.3f, 0f);
            ParticleSystem particles = sparks.AddComponent<ParticleSystem>();
            sparks.AddComponent<ParticleSystemRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Particles/Additive")) { name = "spark" } };
            ParticleSystem.ShapeModule shape = particles.shape;
            shape.shapeType = ParticleSystemShapeType.MeshRenderer;
            shape.meshRenderer = head;
            GameObject glow = new GameObject("fx_light");
            glow.transform.SetParent(attach, false);
            glow.AddComponent<Light>();
            GameObject trail = new GameObject("fx_trail");
            trail.transform.SetParent(attach, false);
            trail.AddComponent<TrailRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Unlit/Transparent")) { name = "trail_glow" } };
        }

        private static GameObject BuildPiece(string name, string displayName, Piece.PieceCategory category, Vector3 size, params Piece.Requirement[] cost)
        {
            GameObject go = Prefab(name, "piece");
            Box(go, size);
            Model(go, "model", size, name);
            Piece piece = go.AddComponent<Piece>();
            piece.m_name = displayName;
            piece.m_description = displayName + "_description";
            piece.m_icon = Icon(name);
            piece.m_category = category;
            piece.m_resources = cost;
            return go;
        }

        private static Piece.Requirement Req(GameObject item, int amount)
        {
            return new Piece.Requirement { m_resItem = item.GetComponent<ItemDrop>(), m_amount = amount, m_recover = true };
        }

        private static GameObject BuildPickable(string name, GameObject item, int amount, float respawnMinutes)
        {
            GameObject go = Prefab(name, "piece_nonsolid");
            Box(go, new Vector3(1f, 1f, 1f));
            Model(go, "stem", new Vector3(0.8f, 0.8f, 0.8f), "plant");
            GameObject fruit = Model(go, "fruit", new Vector3(0.6f, 0.3f, 0.6f), "fruit");
            Pickable pickable = go.AddComponent<Pickable>();
            pickable.m_itemPrefab = item;
            pickable.m_amount = amount;
            pickable.m_respawnTimeMinutes = respawnMinutes;
            pickable.m_hideWhenPicked = fruit;
            return go;
        }

        private static CharacterDrop.Drop Drop(GameObject item, float chance)
        {
            return new CharacterDrop.Drop { m_prefab = item, m_amountMin = 1, m_amountMax = 1, m_chance = chance };
        }

        private static GameObject BuildRagdoll(string name)
        {
            GameObject go = Prefab(name, "character");
            CreatureShader(Model(go, "body", new Vector3(1f, 0.8f, 1f), name));
            go.AddComponent<Ragdoll>();
            return go;
        }

        /// <summary>A creature with a CharacterDrop and a LevelEffects of two level setups (extra parts shown at 2 and 3 stars).</summary>
        private static GameObject Creature(string name, string displayName, float health, bool tameable, GameObject ragdoll, params CharacterDrop.Drop[] drops)
        {
            GameObject go = Prefab(name, "character");
            Box(go, new Vector3(1f, 1f, 1.4f));
            go.AddComponent<ZSyncTransform>();
            Character character = go.AddComponent<Character>();
            character.m_name = displayName;
            character.m_health = health;
            character.m_ragdollPrefab = ragdoll;
            if (tameable)
            {
                go.AddComponent<Tameable>();
            }
            go.AddComponent<CharacterDrop>().m_drops = new List<CharacterDrop.Drop>(drops);

            GameObject visual = new GameObject("Visual");
            visual.transform.SetParent(go.transform, false);
            visual.layer = go.layer;
            GameObject body = Model(visual, "body", new Vector3(1f, 1f, 1.4f), name.ToLowerInvariant() + "_mat");
            CreatureShader(body);
            GameObject star1 = Model(visual, "level_2_part", new Vector3(0.2f, 0.2f, 0.2f), "fur");
            GameObject star2 = Model(visual, "level_3_part", new Vector3(0.3f, 0.3f, 0.3f), "fur");
            star1.SetActive(false);
            star2.SetActive(false);
            LevelEffects effects = visual.AddComponent<LevelEffects>();
            effects.m_mainRender = body.GetComponent<MeshRenderer>();
            effects.m_levelSetups = new List<LevelEffects.LevelSetup>
            {
                new LevelEffects.LevelSetup { m_scale = 1.1f, m_hue = 0.1f, m_saturation = 0.2f, m_value = 0.1f, m_enableObject = star1 },
                new LevelEffects.LevelSetup { m_scale = 1.2f, m_hue = -0.1f, m_saturation = 0.3f, m_value = -0.1f, m_enableObject = star2 },
            };
            return go;
        }

        private static void Effect(string name, string displayName, float ttl)
        {
            StatusEffect effect = ScriptableObject.CreateInstance<StatusEffect>();
            effect.name = name;
            effect.m_name = displayName;
            effect.m_ttl = ttl;
            effect.m_icon = Icon(name);
            StatusEffects.Add(effect);
        }

        private static void AddRecipe(string item, CraftingStation station, params Piece.Requirement[] cost)
        {
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_" + item;
            recipe.m_item = Prefabs[item].GetComponent<ItemDrop>();
            recipe.m_craftingStation = station;
            recipe.m_resources = cost;
            Recipes.Add(recipe);
        }
    }
}
