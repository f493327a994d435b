/*
 * Builds one player prefab and wires its components' serialized fields by name through Set and
 * Part. The order matters because each Set hands its target back: the motor takes the capsule, the
 * controller takes the motor, and the example player takes the controller. Child nodes hold the
 * body and shorts renderers, an eye-height CameraRoot carrying the hidden arms and the weapon
 * holder, and the nickname canvas. BootstrapPlayer is filled last, once every part it names
 * exists. RoomScene.Build hands the returned NetworkObject and the SceneCamera result to the
 * player spawner.
 */
using FIMSpace.FProceduralAnimation;
using FishNet.Component.Animating;
using FishNet.Object;
using Game.Enemy;
using Game.Enemy.Effects;
using General;
using General.Interface;
using KinematicCharacterControllerNetworked;
using KinematicCharacterControllerNetworked.Examples;
using LorvoTo;
using Online.Boot;
using Online.Player;
using Stubs;
using UnityEngine;
using static Start.Parts;
using static Start.UiBuilder;

namespace Start
{
    /// <summary>
    /// The player's network object as BootstrapPlayer's fields name it, the camera it puts on the
    /// local player, and the room's own camera used while the player has no body.
    /// </summary>
    public static class PlayerPrefab
    {
        /// <summary>
        /// Eye height above the player's origin (the capsule's middle is 0.43 above it).
        /// </summary>
        private static readonly Vector3 Eyes = new Vector3(0f, 1.1f, 0f);

        /// <summary>
        /// Each call makes a new prefab with new materials and a new player camera, so nothing is
        /// shared between two builds.
        /// </summary>
        public static NetworkObject Build()
        {
            GameObject prefab = Engine.Prefab("Player");
            Transform root = prefab.transform;

            var networkObject = prefab.AddComponent<NetworkObject>();
            var capsule = prefab.AddComponent<CapsuleCollider>();
            // With a height of 2 centred 0.43 above the origin, the capsule spans from -0.57 to
            // 1.43 in local space, so Eyes at 1.1 sits inside it.
            capsule.radius = 0.43f;
            capsule.height = 2f;
            capsule.center = new Vector3(0f, 0.43f, 0f);

            prefab.AddComponent<KinematicCharacterSystemNetworked>();
            var motor = Set(prefab.AddComponent<KinematicCharacterMotorNetworked>(), ("_capsule", capsule));
            var controller = Set(prefab.AddComponent<ExampleCharacterControllerNetworked>(), ("_motor", motor));
            var examplePlayer = Set(prefab.AddComponent<ExamplePlayerNetworked>(), ("_character", controller));
            var enemy = prefab.AddComponent<Enemy>();
            var input = prefab.AddComponent<InputHandler>();
            var state = prefab.AddComponent<StateHandler>();
            var animator = prefab.AddComponent<Animator>();
            prefab.AddComponent<Character_Controller>();
            // AnimationHandler's _animator gets the NetworkAnimator, while the NetworkAnimator's
            // own _animator gets the plain Animator added above.
            var networkAnimator = Set(prefab.AddComponent<NetworkAnimator>(), ("_animator", animator));
            var animation = Set(prefab.AddComponent<AnimationHandler>(), ("_animator", networkAnimator));

            // pantsBlue is a single instance used by Body, by Shorts and by the _pants part's
            // _blue field. PantsRed appears only in that part.
            var skin = new Material("Skin");
            var pantsBlue = new Material("PantsBlue");
            var body = Renderer<SkinnedMeshRenderer>("Body", root, skin, pantsBlue);
            var shorts = Renderer<SkinnedMeshRenderer>("Shorts", root, pantsBlue);
            Set(prefab.AddComponent<PlayerSkinManager>(), ("_characterMeshRenderer", body));
            Set(prefab.AddComponent<RagdollController>(), ("_ragdollAnimator", prefab.AddComponent<RagdollAnimator2>()));

            // The camera root is handed to BootstrapPlayer as _parentSetCamera, and RoomScene.Turn
            // pitches it, so the arms and weapons below it follow the pitch.
            Transform eyes = Node("CameraRoot", root, Eyes).transform;
            var arms = Renderer<SkinnedMeshRenderer>("Arms", eyes, skin);
            arms.enabled = false;
            // The offset is in the eyes' local space: 0.3 to the right, 0.3 down and 0.4 forward.
            Transform weapons = Node("Weapons", eyes, new Vector3(0.3f, -0.3f, 0.4f)).transform;
            var weaponHandler = Set(prefab.AddComponent<WeaponHandler>(), ("Parent", weapons));
            // Part creates _armIKHelper if the field is null. Parts.Node is written out because a
            // two-argument Node would bind to UiBuilder.Node and add a RectTransform.
            Set(Part(weaponHandler, "_armIKHelper"),
                ("_pointLeftArm", Parts.Node("LeftHandTarget", arms.transform).transform),
                ("_pointRightArm", Parts.Node("RightHandTarget", arms.transform).transform),
                ("_rootBone", arms.transform));

            var effectHandler = Set(prefab.AddComponent<EffectHandler>(), ("_particleFire", Particles("Fire", root)));

            // The nickname over the head, on its own world canvas turned to the camera.
            var canvas = Add<Canvas>("Nickname", root, new Vector3(0f, 2.1f, 0f));
            Set(canvas.gameObject.AddComponent<CanvasLookAtMain>(), ("_canvas", canvas));
            var nickname = Set(canvas.gameObject.AddComponent<NicknameView>(), ("_text", Text("NicknameText", canvas.transform)));

            var bootstrap = prefab.AddComponent<BootstrapPlayer>();
            // The cast boxes a LayerMask rather than the int that GetMask returns.
            var hover = Set(prefab.AddComponent<PlayerHoverDetector>(),
                ("_enemy", enemy),
                ("_playerLayerMask", (LayerMask)LayerMask.GetMask("FirstTeam", "SecondTeam")));

            Set(Part(bootstrap, "_pants"), ("_skinShorts", shorts), ("_blue", pantsBlue), ("_red", new Material("PantsRed")));

            Set(bootstrap,
                ("_camera", Camera()),
                ("_motor", motor),
                ("_characterController", controller),
                ("_examplePlayer", examplePlayer),
                ("_enemy", enemy),
                ("_animationHandler", animation),
                ("_nicknameView", nickname),
                ("_mainRenderer", body),
                ("_armRenderer", arms),
                ("_parentSetCamera", eyes),
                ("_inputHandler", input),
                ("_weaponHandler", weaponHandler),
                ("_effectHandler", effectHandler),
                ("_stateHandler", state),
                ("_playerHoverDetector", hover),
                ("_animator", animator));

            return networkObject;
        }

        /// <summary>
        /// The local player's camera, with the weapon camera under it that the scope narrows too.
        /// </summary>
        private static GameObject Camera()
        {
            // Parts.Add parents WeaponCamera under the camera before its Camera component is
            // added; UiBuilder's two-argument Add would give it a RectTransform.
            GameObject prefab = Engine.Prefab("PlayerCamera");
            prefab.AddComponent<Camera>();
            prefab.AddComponent<AudioListener>();
            Parts.Add<Camera>("WeaponCamera", prefab.transform);
            return prefab;
        }

        public static OrbitalCamera SceneCamera()
        {
            // The OrbitalCamera is returned and becomes the spawner's _cameraPrefab in RoomScene.
            GameObject prefab = Engine.Prefab("SceneCamera");
            prefab.AddComponent<Camera>();
            prefab.AddComponent<AudioListener>();
            return prefab.AddComponent<OrbitalCamera>();
        }
    }
}
