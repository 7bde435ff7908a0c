// Globals the app's layout and pages call through IJSRuntime.
(() => {
    window.systemPrefersDark = () => window.matchMedia?.('(prefers-color-scheme: dark)').matches ?? false;

    // A waiting service worker means a new version is ready; the layout offers a reload.
    window.registerForUpdateAvailableNotification = async (dotnetRef, methodName) => {
        const registration = await navigator.serviceWorker?.getRegistration();
        if (!registration) return;
        const notify = () => dotnetRef.invokeMethodAsync(methodName);
        if (registration.waiting && navigator.serviceWorker.controller) notify();
        registration.addEventListener('updatefound', () => {
            const worker = registration.installing;
            worker?.addEventListener('statechange', () => {
                if (worker.state === 'installed' && navigator.serviceWorker.controller) notify();
            });
        });
    };

    window.applyUpdate = async () => {
        const registration = await navigator.serviceWorker?.getRegistration();
        if (registration?.waiting) {
            navigator.serviceWorker.addEventListener('controllerchange', () => location.reload(), { once: true });
            registration.waiting.postMessage({ type: 'SKIP_WAITING' });
        } else {
            location.reload();
        }
    };

    // Swaps a theme stylesheet marked data-theme-link between its light and dark file, when the
    // host page has one.
    window.setTheme = (name, isDark) => {
        const link = document.querySelector('link[data-theme-link]');
        if (link) link.href = link.dataset.themeLink.replace('{theme}', name + (isDark ? '-dark' : ''));
    };

    // The chosen accents, fonts and reader size as CSS custom properties; null keeps the default.
    const appearance = {
        accentLight: '--app-accent-light', accentDark: '--app-accent-dark', accentContrast: '--app-accent-contrast',
        accentDeepLight: '--app-accent-deep-light', accentDeepDark: '--app-accent-deep-dark',
        uiFontStack: '--app-ui-font', readerFontStack: '--app-reader-font', readerFontSize: '--app-reader-size'
    };
    window.applyAppearance = a => {
        const style = document.documentElement.style;
        for (const [key, property] of Object.entries(appearance)) {
            const value = a?.[key];
            if (value === null || value === undefined) style.removeProperty(property);
            else style.setProperty(property, key === 'readerFontSize' ? value + 'px' : value);
        }
    };

    // Whether a person (wheel, touch or keys) has scrolled since the last reset, so bars only hide
    // for real scrolling.
    let userScrolled = false;
    const scrolled = () => { userScrolled = true; };
    addEventListener('wheel', scrolled, { passive: true });
    addEventListener('touchmove', scrolled, { passive: true });
    addEventListener('keydown', e => {
        if (['ArrowUp', 'ArrowDown', 'PageUp', 'PageDown', 'Home', 'End', ' '].includes(e.key)) scrolled();
    });
    window.hasUserScrolled = () => userScrolled;
    window.resetUserScroll = () => { userScrolled = false; };

    // Optional timing, on when localStorage "rbaPerf" is "1"; read in the browser's performance panel.
    window.rbaPerf = {
        isOn: () => localStorage.getItem('rbaPerf') === '1',
        begin: step => performance.mark(step + ':begin'),
        end: step => {
            performance.measure(step, step + ':begin');
            console.debug(step, performance.getEntriesByName(step).pop()?.duration);
        }
    };

    // Tells the embedded reader page of /bibletemp to follow dark mode.
    window.fetchBibleBridge = {
        postTheme(iframe, isDark) {
            iframe?.contentWindow?.postMessage({ type: 'update', dark: !!isDark }, 'https://app.fetch.bible');
        }
    };
})();
