/*
 * Builds keyboard and controller focus links for the desktop login screen. UpdateNavigation clears
 * the UINavigation graph and registers a node for every selectable control through
 * GetNavigationNodes. It then links the remembered-user rows and links the form controls for the
 * current currentState. Last, it picks a default focus and calls UpdateTopology. It reruns on
 * Start, OnEnable and OnUserReload, so the graph follows the current user list and any hidden
 * buttons.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Login.User;

namespace Sydenor.UI.Login
{
    public class LoginScreenDesktop : LoginScreenBase
    {
        /// <summary>
        /// Created in Initialize; until then UpdateNavigation returns without doing anything.
        /// </summary>
        protected UINavigation navigation;

        protected override void Initialize()
        {
            base.Initialize();
            navigation = AddComponent<UINavigation>();
        }

        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateNavigation();
        }

        protected override void OnUserReload()
        {
            base.OnUserReload();
            UpdateNavigation();
        }

        protected override void UpdateNavigation()
        {
            // Returns early before Initialize has added the component, or while the component is
            // disabled.
            if (navigation == null || !navigation.enabled)
            {
                return;
            }

            // Clear drops the old nodes, so every call rebuilds the whole graph from the current
            // controls.
            navigation.Clear();

            var view = LoginBox;
            GetNavigationNodes(
                view,
                out var language,
                out var close,
                out var name,
                out var pwd,
                out var remember,
                out var login,
                out var forget,
                out var userListNodes,
                out var removeNodes,
                out var firstUserNode,
                out var lastUserNode,
                out var apple,
                out var fb
            );

            // User rows are linked in both states; only the form links below depend on the state.
            CreateNavigationConnectionUserList(removeNodes, language, close, userListNodes, name);

            switch (currentState)
            {
                case LoginViewState.Login:
                    // Up goes to the first user tile, or to the language button when no users are
                    // remembered and firstUserNode is null.
                    name.Down(login).Up(firstUserNode ?? language);
                    // Down reaches the Apple button, or Facebook when Apple is hidden, and is null
                    // when both are hidden.
                    login.Up(name).Left(remember).Down(apple ?? fb);
                    remember.Up(login).Left(lastUserNode ?? name).Right(login);
                    // The close node is still registered when its button is hidden, but then
                    // nothing links right to it.
                    language.Down(name).Right(closeButton.Hidden ? null : close);
                    close.Left(language);
                    break;
                case LoginViewState.Password:
                    pwd.Down(login).Up(close);
                    close.Down(pwd);
                    // Left reaches the forgotten-password button only while that button is
                    // visible.
                    login.Up(pwd).Left(view.ForgottenPassword.Hidden ? null : forget);
                    forget.Up(pwd).Right(login);
                    break;
            }

            // With both social buttons shown, left and right swap between them; with only one
            // shown, its sideways links are null.
            apple?.Up(login).Left(fb).Right(fb);
            fb?.Up(login).Left(apple).Right(apple);
            // Focus starts on the email field in Login state and on the password field otherwise.
            navigation.Default = currentState == LoginViewState.Login ? name : pwd;
            navigation.UpdateTopology();
        }

        private void GetNavigationNodes(
            LoginBox.LoginBoxView view,
            out Node language,
            out Node close,
            out Node name,
            out Node pwd,
            out Node remember,
            out Node login,
            out Node forget,
            out List<Node> userListNodes,
            out List<Node> removeNodes,
            out Node firstUserNode,
            out Node lastUserNode,
            out Node apple,
            out Node fb)
        {
            language = navigation.Add(LanguageDropdown.ButtonComponent);
            close = navigation.Add(closeButton.ButtonComponent);
            (name, pwd, remember, login) = GetBaseLoginNodes();
            // Every control gets a node in both states, even ones the current state never links,
            // such as pwd in Login state.
            forget = view != null ? navigation.Add(view.ForgottenPassword.ButtonComponent) : null;
            (userListNodes, removeNodes) = GetUserListNavigationNodes();
            // Both are null for an empty list, which the ?? fallbacks in UpdateNavigation rely on.
            firstUserNode = userListNodes.FirstOrDefault();
            lastUserNode = userListNodes.LastOrDefault();

            // A hidden social button gets no node, so it is left out of the graph entirely.
            apple =  LoginBox.AppleLoginButton.Hidden ? null : navigation.Add(LoginBox.AppleLoginButton.ButtonComponent);
            fb = LoginBox.FacebookLoginButton.Hidden ? null : navigation.Add(LoginBox.FacebookLoginButton.ButtonComponent);
        }

        private (Node name, Node pwd, Node remember, Node login) GetBaseLoginNodes()
        {
            var name = navigation.Add(LoginBox.EmailInput.InputFieldComponent);
            var pwd = navigation.Add(LoginBox.PasswordInput.InputFieldComponent);
            var remember = navigation.Add(LoginBox.RememberCheckbox.ToggleComponent);
            var login = navigation.Add(LoginBox.LoginButton.ButtonComponent);

            return (name, pwd, remember, login);
        }

        private (List<Node> userListNodes, List<Node> removeNodes) GetUserListNavigationNodes()
        {
            var userListNodes = new List<Node>();
            var removeNodes = new List<Node>();

            for (int i = 0; i < UserList.PageCount; i++)
            {
                // Pages that are not UserListViewItem are skipped; each kept user adds one tile
                // node and one remove node together, so index i names the same user in both lists.
                if (UserList.GetPage(i) is UserListViewItem user)
                {
                    userListNodes.Add(navigation.Add(user.ButtonComponent));
                    removeNodes.Add(navigation.Add(user.RemoveButton.ButtonComponent));
                }
            }

            return (userListNodes, removeNodes);
        }

        private static void CreateNavigationConnectionUserList(
            List<Node> removeNodes,
            Node language,
            Node close,
            List<Node> userListNodes,
            Node name)
        {
            // Builds two rows, with the remove buttons above their user tiles. Each row's left end
            // leads to close, or to language when close is null, and its right end leads to
            // language. For three users, removeNodes[0].Left is close and removeNodes[2].Right is
            // language. Indexing userListNodes[i] relies on both lists having equal length.
            for (int i = 0; i < removeNodes.Count; i++)
            {
                Node item = removeNodes[i];
                item.Left(i > 0 ? removeNodes[i - 1] : close ?? language)
                    .Right(i < removeNodes.Count - 1 ? removeNodes[i + 1] : language)
                    .Down(userListNodes[i])
                    .Up(language);

                // Tiles lead down to the email field and up to their own remove button.
                Node userListNode = userListNodes[i];
                userListNode.Left(i > 0 ? userListNodes[i - 1] : close ?? language)
                    .Right(i < userListNodes.Count - 1 ? userListNodes[i + 1] : language)
                    .Down(name)
                    .Up(removeNodes[i]);
            }
        }
    }
}
