/*
 * Holds one shared view-hunk controller and one shared repository controller for the extension.
 */
namespace GitLineCodeLens.Controllers {
    static class Controller {
        public readonly static ViewHunkController ViewHunk = new ViewHunkController();

        public readonly static GitRepositoryController Repository = new GitRepositoryController();
    }
}
