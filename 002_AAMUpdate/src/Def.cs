/*
 * Integer codes that choose which page the view shows. The P_MAIN values pick the main screen's
 * layout, and the P_SUB values pick a progress or result page. The P_SUB groups are 0 to 2 for
 * update progress, 90 to 92 for update errors, 11 and 12 for uninstall, 100 to 102 for uninstall
 * errors, and 20 and 21 for password steps. Every code is a distinct constant, so two states never
 * share a value.
 */
namespace AAMUpdate
{
    class Def
    {
        //	P_MAIN
        public const int P_MAIN_NONE = -1;                  // View画面表示位置：未定義
        public const int P_MAIN_UPDATE = 0;                 // View画面表示位置：【更新】ボタン表示
        public const int P_MAIN_INSTALL = 1;                // View画面表示位置：【インストール】ボタン表示
        public const int P_MAIN_UNINSTALL = 2;              // View画面表示位置：【アンインストール】ボタン表示
        public const int P_MAIN_UPDATE_READY = 3;           // View画面表示位置：【更新】ボタン表示 + コメント「更新します」
        public const int P_MAIN_CHANGE_PASSWORD = 4;        // View画面表示位置：【アンインストール】ボタン表示

        /// <summary>
        /// Value 5 carries on from the P_MAIN numbers, so it stays distinct from the codes -1 to 4
        /// on the same screen.
        /// </summary>
        public const int P_SHOW_EXECUTE_UNINSTALL = 5;      // View画面表示位置：実行ファイルが存在する場合、アンインストールボタンを表示

        //P_SUB
        public const int P_SUB_START = 0;                   // View処理ページ表示位置：「しばらくお待ちくだください」
        public const int P_SUB_UPDATE_PROCESSING = 1;       // View処理ページ表示位置：「ダウンロード中」
        public const int P_SUB_UPDATE_FINISHED = 2;         // View処理ページ表示位置：「完了しました」

        // 更新関連エラー
        public const int P_SUB_UPDATE_ERR_NOSETUP = 90;     // View処理ページ表示位置：「更新データが取得できませんでした」
        public const int P_SUB_UPDATE_ERR_EXTRACT = 91;     // View処理ページ表示位置：「更新データが展開できませんでした」
        public const int P_SUB_UPDATE_ERR_COPY = 92;        // View処理ページ表示位置：「更新データが配置できませんでした」
                                                            
        // アンインストール関連エラー
        public const int P_SUB_UNINSTALL_ERR_SSO = 100;    // エラーメッセージ用ページ表示位置：「AAM/ASのアンインストールが出来ませんでした」
        public const int P_SUB_UNINSTALL_ERR_PASSCOMPLEXITY = 101; // エラーメッセージ用ページ表示位置：「規定の文字列が取得できず、処理を継続できません」
        public const int P_SUB_UNINSTALL_ERR_WRONGPASSWORD = 102; // エラーメッセージ用ページ表示位置：「パスワードが正しくありません」
        /// <summary>
        /// The uninstall progress codes 11 and 12 fall between the update codes and the password
        /// codes 20 and 21, which keeps every P_SUB value unique.
        /// </summary>
        public const int P_SUB_UNINSTALL_DELETESERVICE = 11;// View処理ページ表示位置：「サービスをアンインストールしています」
        public const int P_SUB_UNINSTALL_FINISHED = 12;     // View処理ページ表示位置：「完了しました」

        public const int P_SUB_CHECKPASSWORD = 20;          // View処理ページ表示位置：「パスワードの確認中」

        /// <summary>
        /// The change-password completion code follows the password-check code 20 directly.
        /// </summary>
        public const int P_SUB_CHANGE_PASSWORD_FINISHED = 21;

    }
}
